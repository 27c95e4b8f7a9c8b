// Stand-in for the payment terminal vendor's DualConnector SDK: the real one is a device driver
// that talks to the terminal over a serial port and cannot be had. Only the members that
// Acquiring.Library and DCException use are here. It answers at once, with no port: Exchange
// echoes the request it is sent into the response, and the result codes are settable so the
// error paths can be driven.
namespace DualConnector
{
    public interface ISAPacket
    {
        int OperationCode { get; set; }
        int TerminalTrxID { get; set; }
        int CommandMode { get; set; }
        int CommandMode2 { get; set; }
        string TerminalID { get; set; }
        string CurrencyCode { get; set; }
        string Amount { get; set; }
        string AdditionalAmount { get; set; }
        string AuthorizationCode { get; set; }
        string ReferenceNumber { get; set; }
        string VoidCreditAmount { get; set; }
        string VoidCreditCount { get; set; }
    }

    public class SAPacket : ISAPacket
    {
        public int OperationCode { get; set; }
        public int TerminalTrxID { get; set; }
        public int CommandMode { get; set; }
        public int CommandMode2 { get; set; }
        public string TerminalID { get; set; }
        public string CurrencyCode { get; set; }
        public string Amount { get; set; }
        public string AdditionalAmount { get; set; }
        public string AuthorizationCode { get; set; }
        public string ReferenceNumber { get; set; }
        public string VoidCreditAmount { get; set; }
        public string VoidCreditCount { get; set; }
    }

    public class DCLink
    {
        /// <summary>Code InitResources returns (0 = success).</summary>
        public static int InitResourcesResult = 0;
        /// <summary>Code Exchange returns (0 = success).</summary>
        public static int ExchangeResult = 0;
        /// <summary>The request most recently sent to the terminal by any link.</summary>
        public static ISAPacket LastRequest;

        /// <summary>Port settings last given to SetChannelTerminalParam.</summary>
        public long[] ChannelParams { get; private set; }

        public void SetChannelTerminalParam(long nCOM, long BaudRate, long ByteSize, long Parity, long StopBits, long FlowCtrl)
        {
            ChannelParams = new[] { nCOM, BaudRate, ByteSize, Parity, StopBits, FlowCtrl };
        }

        public int InitResources()
        {
            return InitResourcesResult;
        }

        public int Exchange(ref ISAPacket request, ref ISAPacket response, int timeoutMs)
        {
            LastRequest = request;
            response.OperationCode = request.OperationCode;
            response.TerminalTrxID = request.TerminalTrxID;
            response.CommandMode = request.CommandMode;
            response.CommandMode2 = request.CommandMode2;
            response.TerminalID = request.TerminalID;
            response.CurrencyCode = request.CurrencyCode;
            response.Amount = request.Amount;
            response.AdditionalAmount = request.AdditionalAmount;
            response.AuthorizationCode = request.AuthorizationCode;
            response.ReferenceNumber = request.ReferenceNumber;
            response.VoidCreditAmount = request.VoidCreditAmount;
            response.VoidCreditCount = request.VoidCreditCount;
            return ExchangeResult;
        }

        public void Dispose()
        {
        }
    }
}
