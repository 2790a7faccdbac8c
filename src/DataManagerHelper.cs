/*
 * Keeps data-sheet and settings-file proxy objects in two static tables keyed by a caller-supplied
 * index, so that a JavaScript host can create, call and release them over separate calls. Each
 * entry point casts its parameter object to a string-keyed dictionary. The class_name key picks
 * the table and the index key picks the entry. CreateCLRInstance must run before CallCLRMethod or
 * DisposeCLRInstance for a given index, because both lookups throw when the index is absent. Every
 * read and write of a table happens under a lock on that table object, and target methods are
 * found by name through reflection at call time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Reflection;

using RENRIVAN.DataManager.DataSheet;
using RENRIVAN.DataManager.IFOFile;

namespace RENRIVAN.Framework.Edge
{
    /// <summary>
    /// Instances hold no state of their own, so every instance shares the two static tables.
    /// </summary>
    public class DataManagerHelper
    {
        ///////////////////////////////////////////////////////////////
        //
        // members
        //
        ///////////////////////////////////////////////////////////////
        private static IDictionary<int, IDataSheetProxy> mDataSheetProxyTable = new Dictionary<int, IDataSheetProxy>();
        /// <summary>
        /// An index is unique only within its own table, so a data-sheet proxy and a settings proxy
        /// may use the same number.
        /// </summary>
        private static IDictionary<int, IFOFileProxy> mIFOFileProxyTable = new Dictionary<int, IFOFileProxy>();

        ///////////////////////////////////////////////////////////////
        //
        // constructor
        //
        ///////////////////////////////////////////////////////////////
        /// <summary>
        /// constructor 
        /// </summary>
        public DataManagerHelper()
        {
        }

        ///////////////////////////////////////////////////////////////
        //
        // Entry Points for EdgeJS 
        //
        ///////////////////////////////////////////////////////////////
        /// <summary>
        /// init instance
        /// </summary>
        /// <param name="jsParamAssoc"></param>
        /// <returns></returns>
        public async Task<object> InitInstance(object jsParamAssoc) {
            // Always completes with null, and the parameter is never read.
            return null;
        }

        /// <summary>
        /// CLRインスタンスの生成
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<object> CreateCLRInstance(object input)
        {
            // Runs CreateInstance on a thread-pool task, passing it the raw parameter object,
            // and completes with its index once the entry is in the table.
            return await Task<object>.Factory.StartNew(CreateInstance, input);
        }

        /// <summary>
        /// CLRの型のインスタンスを生成
        /// </summary>
        /// <param name="jsParamAssoc"></param>
        /// <returns></returns>
        private object CreateInstance(object jsParamAssoc)
        {
            // jsParamAssocを変換
            IDictionary<string, Object> convAssoc = AssocToDict(jsParamAssoc);

            // A missing key makes the lookup throw, and a value that is not a string makes the
            // cast throw.
            string classType = (string)convAssoc["class_name"];
            string resourceName = (string)convAssoc["resource_name"];
            // Stays -1 when class_name matches neither supported name, and then no table is
            // touched.
            int createIndex = -1;

            // DataSheetProxyの場合
            if (classType.Equals("DataSheetProxy"))
            {
                IDataSheetProxy proxy = null;
                // リソース名がnullの場合は、EnhancedVDTを使用していない固定リソースと判定
                if( resourceName != null && ExtVDTDataSheetProxy.IsEnhancedDataSet(resourceName) )
                {
                    // Chosen only when IsEnhancedDataSet accepts the name, so every other name,
                    // and null, falls through to VDTDataSheetProxy.
                    proxy = new ExtVDTDataSheetProxy();
                }
                else
                {
                    proxy = new VDTDataSheetProxy();
                }

                lock (mDataSheetProxyTable)
                {
                    // このタイミングで辞書に追加する
                    // （createCLRInstance完了後にDispose（辞書から取り除く）がコールされる可能性があるため）
                    createIndex = (int)convAssoc["index"];
                    // Indexer assignment replaces any proxy already stored under the same index
                    // instead of throwing, so the host must keep indexes unique within each table.
                    mDataSheetProxyTable[createIndex] = proxy;
                }
            }
            else if (classType.Equals("IFOFileProxy"))
            {
                IFOFileProxy proxy = new IFOFileProxy();

                lock (mIFOFileProxyTable)
                {
                    // パス取得
                    string dataRootDirName = (string)convAssoc["data_root_dir_name"];

                    // このタイミングで辞書に追加する
                    // （createCLRInstance完了後にDispose（辞書から取り除く）がコールされる可能性があるため）
                    createIndex = (int)convAssoc["index"];
                    mIFOFileProxyTable[createIndex] = proxy;
                }
            }
            // Returns the caller-supplied index unchanged, for example index 3 yields 3, or -1 for
            // an unsupported class.
            return createIndex;
        }

        /// <summary>
        /// CLRインスタンスのメソッド呼び出し
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<object> CallCLRMethod(object input)
        {
            // Runs CallMethod on the calling thread, unlike CreateCLRInstance, which starts a
            // task.
            return CallMethod(input);
        }

        /// <summary>
        /// CLRインスタンスのメソッドを呼び出す
        /// </summary>
        /// <param name="jsParamAssoc"></param>
        /// <returns></returns>
        private object CallMethod(object jsParamAssoc)
        {
            // jsParamAssocを変換
            IDictionary<string, Object> convAssoc = AssocToDict(jsParamAssoc);

            string classType = (string)convAssoc["class_name"];
            string methodName = (string)convAssoc["method_name"];
            // The argument array's length and element types must match the target method's
            // parameters, or Invoke throws.
            Object[] methodArgs = (Object[])convAssoc["method_args"];
            // The index must arrive boxed as an int, because unboxing a boxed double or long
            // straight to int throws InvalidCastException.
            int index = (int)convAssoc["index"];
            object retObj = null;

            if (classType.Equals("DataSheetProxy"))
            {
                IDataSheetProxy proxy;
                lock (mDataSheetProxyTable)
                {
                    proxy = GetDataSheetProxy(index);
                    Type type = proxy.GetType();
                    // Looking up by name alone finds only public methods and throws
                    // AmbiguousMatchException for an overloaded name. An unknown name gives null,
                    // and the next line then throws.
                    MethodInfo method = type.GetMethod(methodName);
                    // The call runs while the table lock is held, so calls on proxies in one table
                    // run one at a time and cannot interleave with disposal of the same index.
                    // Exceptions from the target arrive wrapped in TargetInvocationException.
                    retObj = method.Invoke(proxy, methodArgs);
                }
            }
            else if (classType.Equals("IFOFileProxy"))
            {
                IFOFileProxy proxy;
                lock (mIFOFileProxyTable)
                {
                    proxy = GetIFOFileProxy(index);
                    Type type = proxy.GetType();
                    MethodInfo method = type.GetMethod(methodName);
                    retObj = method.Invoke(proxy, methodArgs);
                }
            }
            else
            {
                throw new ArgumentException("unsupported class: " + classType);
            }
            return retObj;
        }

        /// <summary>
        /// 動的生成したCLRインスタンスを解放
        /// </summary>
        /// <param name="jsParamAssoc"></param>
        /// <returns></returns>
        public async Task<object> DisposeCLRInstance(object jsParamAssoc)
        {
            // jsParamAssocを変換
            IDictionary<string, Object> convAssoc = AssocToDict(jsParamAssoc);
            int index = (int)convAssoc["index"];
            string classType = (string)convAssoc["class_name"];
            object retObj = null;
            if (classType.Equals("DataSheetProxy"))
            {
                lock (mDataSheetProxyTable)
                {
                    IDataSheetProxy proxy = GetDataSheetProxy(index);
                    Type type = proxy.GetType();
                    // Invoked before the entry is removed, and its return value is what the caller
                    // receives.
                    MethodInfo method = type.GetMethod("DisposeResource");
                    retObj = method.Invoke(proxy, new Object[] { });

                    // 辞書から削除
                    mDataSheetProxyTable.Remove(index);
                    GC.Collect();
                }
            }
            else if (classType.Equals("IFOFileProxy"))
            {
                lock (mIFOFileProxyTable)
                {
                    // The lookup only checks that the index exists and throws if it does not. No
                    // method is called on the settings proxy, so retObj stays null.
                    GetIFOFileProxy(index);
                    mIFOFileProxyTable.Remove(index);
                }
            }
            else
            {
                throw new ArgumentException("unsupported class: " + classType);
            }
            GC.Collect();
            return retObj;
        }

        ///////////////////////////////////////////////////////////////
        //
        // private method
        //
        ///////////////////////////////////////////////////////////////
        /// <summary>
        /// インデックスに対応するDataSheetProxyを取得
        /// </summary>
        /// <param name="index"></param>
        private IDataSheetProxy GetDataSheetProxy(int index)
        {
            // Both getters read the tables without locking, so they must be called with the
            // matching table already locked, as every caller here does. An unknown index throws a
            // plain Exception whose message carries the index, for example "index:7".
            if (!mDataSheetProxyTable.ContainsKey(index))
            {
                throw new Exception("index:" + index);
            }
            IDataSheetProxy proxy = mDataSheetProxyTable[index];
            return proxy;
        }

        /// <summary>
        /// インデックスに対応するIFOFileProxyを取得
        /// </summary>
        /// <param name="index"></param>
        private IFOFileProxy GetIFOFileProxy(int index)
        {
            if (!mIFOFileProxyTable.ContainsKey(index))
            {
                throw new Exception("index:" + index);
            }
            IFOFileProxy proxy = mIFOFileProxyTable[index];
            return proxy;
        }

        /// <summary>
        /// jsParamAssocを辞書に変換
        /// </summary>
        /// <param name="jsParamAssoc"></param>
        /// <returns></returns>
        private IDictionary<string, Object> AssocToDict(object jsParamAssoc)
        {
            // A direct cast, so a parameter that is not a string-keyed dictionary throws
            // InvalidCastException. A null parameter passes through as null, which makes the
            // caller's first key lookup throw.
            return (IDictionary<string, Object>)jsParamAssoc;
        }
    }
}
