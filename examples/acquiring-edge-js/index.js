// Calls each Acquiring.Library job the way a Node.js host does, through edge-js on Mono.
// Build first: dotnet build ../../src/Acquiring/Acquiring.csproj
const path = require('path');
const edge = require('edge-js');
const dll = path.resolve(__dirname, '../../src/Acquiring/bin/Debug/net48/Acquiring.dll');
const job = name => edge.func({ assemblyFile: dll, typeName: 'Acquiring.Library', methodName: name });
const sale = { TerminalID: '00000001', CurrencyCode: '643', Amount: '10000' };
const calls = [
  ['Init', { nCOM: 1, BaudRate: 115200, TerminalID: '00000001' }],
  ['TestConnection', { TerminalID: '00000001' }],
  ['Sale', sale],
  ['Return', { ...sale, AuthorizationCode: 'A1B2C3', ReferenceNumber: '123456789012', VoidCreditAmount: '', VoidCreditCount: '' }],
  ['Cancel', { ...sale, TerminalTrxID: 42, AuthorizationCode: 'A1B2C3', ReferenceNumber: '123456789012' }],
  ['EmergencyCancel', { ...sale, TerminalTrxID: 42 }],
  ['Revision', { TerminalID: '00000001' }],
  ['ShortReport', { TerminalID: '00000001' }],
  ['FullReport', { TerminalID: '00000001' }],
  ['CheckCopy', { TerminalID: '00000001' }],
];
(async () => {
  for (const [name, input] of calls) {
    try {
      const res = await new Promise((ok, fail) => job(name)(input, (err, r) => err ? fail(err) : ok(r)));
      console.log(name, JSON.stringify(res));
    } catch (err) {
      console.log(name, 'error:', err.Message || err.message || String(err));
    }
  }
})();
