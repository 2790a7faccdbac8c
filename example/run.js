// The JavaScript host's part: binds DataManagerHelper's four entry points through edge-js, runs the
// calls read as a JSON array from standard input in order and prints each result, or the error's
// message, as JSON on its own line.
const edge = require('edge-js');
const path = require('path');

const assemblyFile = path.join(__dirname, '../src/bin/Release/net10.0/RENRIVAN.Framework.Edge.dll');
const bind = (methodName) => edge.func({ assemblyFile, typeName: 'RENRIVAN.Framework.Edge.DataManagerHelper', methodName });
const entryPoints = {};
for (const name of ['InitInstance', 'CreateCLRInstance', 'CallCLRMethod', 'DisposeCLRInstance']) {
    entryPoints[name] = bind(name);
}

// edge-js throws synchronously when the returned Task has already failed, so each call is wrapped.
const call = (method, input) => new Promise((resolve, reject) => entryPoints[method](input, (error, result) => (error ? reject(error) : resolve(result))));

(async () => {
    const calls = JSON.parse(require('fs').readFileSync(0, 'utf8'));
    for (const { method, input } of calls) {
        try {
            console.log(JSON.stringify(await call(method, input)));
        } catch (error) {
            console.log(JSON.stringify(error.message));
        }
    }
})();
