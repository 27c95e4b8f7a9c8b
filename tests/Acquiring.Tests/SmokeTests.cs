using System.Dynamic;
using Xunit;
public class SmokeTests { [Fact] public async System.Threading.Tasks.Task Sale() { dynamic i = new ExpandoObject(); i.TerminalID="1"; i.CurrencyCode="643"; i.Amount="100"; var r = (DualConnector.ISAPacket)await new Acquiring.Library().Sale(i); Assert.Equal(1, r.OperationCode);} }
