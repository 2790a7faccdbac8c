/*
 * Stand-in for the RENRIVAN.DataManager library's data-sheet proxies, which cannot be had here.
 * It holds only the members that DataManagerHelper calls.
 */
using System;

namespace RENRIVAN.DataManager.DataSheet
{
    /// <summary>
    /// data-sheet proxy
    /// </summary>
    public interface IDataSheetProxy
    {
        bool DisposeResource();
    }

    /// <summary>
    /// data-sheet proxy over a fixed resource
    /// </summary>
    public class VDTDataSheetProxy : IDataSheetProxy
    {
        ///////////////////////////////////////////////////////////////
        //
        // members
        //
        ///////////////////////////////////////////////////////////////
        private bool mDisposed = false;

        ///////////////////////////////////////////////////////////////
        //
        // public method
        //
        ///////////////////////////////////////////////////////////////
        /// <summary>
        /// Releases the resource once: true when this call released it, false when it was
        /// already released.
        /// </summary>
        /// <returns></returns>
        public bool DisposeResource()
        {
            if (mDisposed)
            {
                return false;
            }
            mDisposed = true;
            return true;
        }
    }

    /// <summary>
    /// data-sheet proxy over an enhanced resource
    /// </summary>
    public class ExtVDTDataSheetProxy : VDTDataSheetProxy
    {
        /// <summary>
        /// true when the resource name ends in .evdt, ignoring case
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public static bool IsEnhancedDataSet(string resourceName)
        {
            return resourceName.EndsWith(".evdt", StringComparison.OrdinalIgnoreCase);
        }
    }
}
