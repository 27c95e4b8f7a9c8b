/*
 * Wraps a card-terminal library behind async methods that take a dynamic input and return either
 * the live link or a response packet. Each operation opens its own DCLink, runs InitResources,
 * fills an ISAPacket request and calls Exchange, with both blocking calls run through Task.Run. A
 * non-zero result code from either call is raised as a DCException carrying the link and, after
 * the exchange, the response. Init is the only method that reads the port settings and stores them
 * in fields; the other operations never read those fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using DualConnector;

namespace Acquiring
{
	public class Library
	{
        /// <summary>
        /// Most exchanges wait up to BaseTimeout. EmergencyCancel and Revision pass the longer
        /// RevisionTimeout to Exchange instead.
        /// </summary>
        readonly int BaseTimeout = 180000; // 3 мин
        readonly int RevisionTimeout = 900000; // 15 мин 
        /// <summary>
        /// TerminalID, nCOM and BaudRate are assigned only in Init. StopBits is never assigned in
        /// this class, so Init always sends 0 for it.
        /// </summary>
        string TerminalID = "";
        long nCOM = 0;
        long BaudRate = 0;
        long StopBits = 0;
        /// <summary>
        /// Fixed line settings passed to SetChannelTerminalParam next to the per-call port number
        /// and baud rate.
        /// </summary>
        readonly long ByteSize = 8;
        readonly long Parity = 0;
        readonly long FlowCtrl = 0;
        /// <summary>
        /// Lets Return and Cancel read an optional member of the dynamic input without a binder error.
        /// Dictionary-backed inputs are checked by key, other objects by public property. A null
        /// input counts as missing.
        /// </summary>
        private bool PropertyExists(object obj, string name)
        {
            if (obj == null) return false;
            if (obj is IDictionary<string, object> dict)
                return dict.ContainsKey(name);
            return obj.GetType().GetProperty(name) != null;
        }

        /// <summary>
        /// Validates and applies the channel settings from the input, then initialises the link. On
        /// success it returns the DCLink itself rather than a packet.
        /// </summary>
        public async Task<object> Init(dynamic input) //МВИ
		{	
			// The casts bind at run time, so a missing nCOM, BaudRate or TerminalID member throws
			// before any link work starts.
			nCOM = (long)input.nCOM;
			BaudRate = (long)input.BaudRate;
			TerminalID = (string)input.TerminalID;

			DCLink dclink = new DCLink();
			// The link is created before this check so the exception can carry it. For example,
			// nCOM = 0 with BaudRate = 9600 still throws here.
			if (nCOM == 0 || BaudRate == 0){
                throw new DCException("Параметры подключения не установлены", dclink, null);
            }
			// The settings must be set before InitResources runs, so that initialisation uses this
			// channel.
			dclink.SetChannelTerminalParam(nCOM, BaudRate, ByteSize, Parity, StopBits, FlowCtrl);
			int result = await Task.Run(() => dclink.InitResources());
			if (result != 0){
				throw new DCException("Ошибка при инициализации терминала", dclink, null);
            }
			// The link is returned without Dispose, so the caller owns it from here.
			return dclink;
		}
		/// <summary>
		/// Runs a connection test for the given TerminalID. The pattern here (new link, init, one
		/// exchange, dispose on success) repeats in every operation below.
		/// </summary>
		public async Task<object> TestConnection(dynamic input) //USR 26 МВИ 7.1 
        {
            // A fresh link is made on each call and no channel parameters are set on it here.
            DCLink dclink = new DCLink();
			int resultInit = await Task.Run(() => dclink.InitResources());
			if (resultInit != 0){
				throw new DCException("Ошибка при инициализации терминала", dclink, null);
            }

			ISAPacket request = new SAPacket();
			ISAPacket response = new SAPacket();
			request.OperationCode = (int)Operations.TEST_CONNECTION;
			request.TerminalID = (string)input.TerminalID;
			// Exchange takes both packets by ref and fills the response. The method waits up to
			// BaseTimeout for it.
			int result = await Task.Run(() => dclink.Exchange(ref request, ref response, BaseTimeout));
			// The response is attached to the exception, so the caller can still inspect whatever
			// the terminal sent back.
			if (result != 0){
				throw new DCException("Ошибка при тесте соединения", dclink, response);
            }
			// Dispose is reached only after both calls succeed. On failure the link goes into the
			// DCException instead.
			dclink.Dispose();
			return response;
		}

		/// <summary>
		/// A sale needs TerminalID, CurrencyCode and Amount. All three are read with direct casts,
		/// so each must be present.
		/// </summary>
		public async Task<object> Sale(dynamic input) //USR 1 МВИ 7.2 
		{
            DCLink dclink = new DCLink();
			int resultInit = await Task.Run(() => dclink.InitResources());
			if (resultInit != 0){
				throw new DCException("Ошибка при инициализации терминала", dclink, null);
            }

			ISAPacket request = new SAPacket();
			ISAPacket response = new SAPacket();
			request.OperationCode = (int)Operations.SALE;
			request.TerminalID = (string)input.TerminalID;
			// Currency and amount are copied as strings, exactly as the caller supplied them.
			request.CurrencyCode = (string)input.CurrencyCode;
			request.Amount = (string)input.Amount;
			int result = await Task.Run(() => dclink.Exchange(ref request, ref response, BaseTimeout));
			if (result != 0){
				throw new DCException("Ошибка при оплате", dclink, response);
            }
			dclink.Dispose();
			return response;
		}

		/// <summary>
		/// Builds the same request as Sale, plus optional fields that let the refund refer to an
		/// earlier transaction.
		/// </summary>
		public async Task<object> Return(dynamic input) //USR 29 МВИ 7.3
        {
            DCLink dclink = new DCLink();
			int resultInit = await Task.Run(() => dclink.InitResources());
			if (resultInit != 0){
				throw new DCException("Ошибка при инициализации терминала", dclink, null);
            }

			ISAPacket request = new SAPacket();
			ISAPacket response = new SAPacket();
			request.OperationCode = (int)Operations.RETURN;
			request.TerminalID = (string)input.TerminalID;
			request.CurrencyCode = (string)input.CurrencyCode;
			request.Amount = (string)input.Amount;

			// Optional fields are copied only when present and non-empty, so a missing field or an
			// empty string leaves the packet field at its default rather than sending a blank.
			string AuthorizationCodeInput = PropertyExists(input, "AuthorizationCode") ? (string)input.AuthorizationCode : null;
			if (!String.IsNullOrEmpty(AuthorizationCodeInput) )
				request.AuthorizationCode = AuthorizationCodeInput;

			string ReferenceNumberInput = PropertyExists(input, "ReferenceNumber") ? (string)input.ReferenceNumber : null;
			if (!String.IsNullOrEmpty(ReferenceNumberInput) )
				request.ReferenceNumber = ReferenceNumberInput;

			// The two void-credit fields are checked one at a time, so a caller may supply either
			// one alone.
			string VoidCreditAmountInput = PropertyExists(input, "VoidCreditAmount") ? (string)input.VoidCreditAmount : null;
			if (!String.IsNullOrEmpty(VoidCreditAmountInput) )
				request.VoidCreditAmount = VoidCreditAmountInput;
			string VoidCreditCountInput = PropertyExists(input, "VoidCreditCount") ? (string)input.VoidCreditCount : null;
			if (!String.IsNullOrEmpty(VoidCreditCountInput) )
				request.VoidCreditCount = VoidCreditCountInput;

			int result = await Task.Run(() => dclink.Exchange(ref request, ref response, BaseTimeout));
			if (result != 0){
				throw new DCException("Ошибка при возврате", dclink, response);
            }
			dclink.Dispose();
			return response;
		}

		/// <summary>
		/// Unlike Return, Cancel requires TerminalTrxID. It also accepts AdditionalAmount besides
		/// the authorization and reference fields.
		/// </summary>
		public async Task<object> Cancel(dynamic input) //USR 4 МВИ 7.4 
        {
            DCLink dclink = new DCLink();
			int resultInit = await Task.Run(() => dclink.InitResources());
			if (resultInit != 0){
				throw new DCException("Ошибка при инициализации терминала", dclink, null);
            }

			ISAPacket request = new SAPacket();
			ISAPacket response = new SAPacket();
			request.OperationCode = (int)Operations.CANCEL;
			request.TerminalID = (string)input.TerminalID;
			request.CurrencyCode = (string)input.CurrencyCode;
			request.Amount = (string)input.Amount;
			// This is a direct cast with no existence check, so an input without TerminalTrxID
			// fails at run time.
			request.TerminalTrxID = (int)input.TerminalTrxID;
			// The optional fields are probed with PropertyExists, so an input may leave them out.
			if (PropertyExists(input, "AdditionalAmount")) {
                // The nested check has the same effect as the ternary form below: the field is set
                // only when the value is non-empty.
                string AdditionalAmountInput = (string)input.AdditionalAmount;
                if (!String.IsNullOrEmpty(AdditionalAmountInput)) request.AdditionalAmount = AdditionalAmountInput;
            }

			string AuthorizationCodeInput = PropertyExists(input, "AuthorizationCode") ? (string)input.AuthorizationCode : null;
			if (!String.IsNullOrEmpty(AuthorizationCodeInput) )
				request.AuthorizationCode = AuthorizationCodeInput;

			string ReferenceNumberInput = PropertyExists(input, "ReferenceNumber") ? (string)input.ReferenceNumber : null;
			if (!String.IsNullOrEmpty(ReferenceNumberInput) )
				request.ReferenceNumber = ReferenceNumberInput;

			int result = await Task.Run(() => dclink.Exchange(ref request, ref response, BaseTimeout));
			if (result != 0){
				throw new DCException("Ошибка при отмене", dclink, response);
            }
			dclink.Dispose();
			return response;
		}

		/// <summary>
		/// Takes the same required fields as Cancel but no optional ones. It waits up to
		/// RevisionTimeout rather than BaseTimeout.
		/// </summary>
		public async Task<object> EmergencyCancel(dynamic input) //USR 53 МВИ 7.5 
        {
            DCLink dclink = new DCLink();
			int resultInit = await Task.Run(() => dclink.InitResources());
			if (resultInit != 0){
				throw new DCException("Ошибка при инициализации терминала", dclink, null);
            }

			ISAPacket request = new SAPacket();
			ISAPacket response = new SAPacket();
			request.OperationCode = (int)Operations.EMERGENCY_CANEL;
			request.TerminalID = (string)input.TerminalID;
			request.CurrencyCode = (string)input.CurrencyCode;
			request.Amount = (string)input.Amount;
			request.TerminalTrxID = (int)input.TerminalTrxID;
			int result = await Task.Run(() => dclink.Exchange(ref request, ref response, RevisionTimeout));
			if (result != 0){
				throw new DCException("Ошибка при аварийной отмене", dclink, response);
            }
			dclink.Dispose();
			return response;
		}

		/// <summary>
		/// Needs only TerminalID and uses the longer RevisionTimeout for the exchange.
		/// </summary>
		public async Task<object> Revision(dynamic input) //USR 59 МВИ 7.6 
        {
            DCLink dclink = new DCLink();
			int resultInit = await Task.Run(() => dclink.InitResources());
			if (resultInit != 0){
				throw new DCException("Ошибка при инициализации терминала", dclink, null);
            }
            
			ISAPacket request = new SAPacket();
			ISAPacket response = new SAPacket();
			request.OperationCode = (int)Operations.REVISION;
			request.TerminalID = (string)input.TerminalID;
			int result = await Task.Run(() => dclink.Exchange(ref request, ref response, RevisionTimeout));
			if (result != 0){
				throw new DCException("Ошибка при сверке итогов", dclink, response);
            }
			dclink.Dispose();
			return response;
		}
		/// <summary>
		/// Reports are sent as USER_COMMAND operations, and CommandMode2 picks which report is
		/// produced.
		/// </summary>
		public async Task<object> ShortReport(dynamic input) //USR 63 CM2=20 МВИ 7.7 
        {
            DCLink dclink = new DCLink();
			int resultInit = await Task.Run(() => dclink.InitResources());
			if (resultInit != 0){
				throw new DCException("Ошибка при инициализации терминала", dclink, null);
            }
            
			ISAPacket request = new SAPacket();
			ISAPacket response = new SAPacket();
			// FullReport and CheckCopy build the same packet as this method; they differ only in
			// the CommandMode2 value and, for CheckCopy, in CommandMode.
			request.OperationCode = (int)Operations.USER_COMMAND;
			request.CommandMode2 = (int)Operations.SHORT_REPORT;
			request.TerminalID = (string)input.TerminalID;
			int result = await Task.Run(() => dclink.Exchange(ref request, ref response, BaseTimeout));
			if (result != 0){
				throw new DCException("Ошибка при выполнении краткого отчета", dclink, response);
            }
			dclink.Dispose();
			return response;
		}

		public async Task<object> FullReport(dynamic input) //USR 63 CM2=21 МВИ 7.8 
        {
            DCLink dclink = new DCLink();
			int resultInit = await Task.Run(() => dclink.InitResources());
			if (resultInit != 0){
				throw new DCException("Ошибка при инициализации терминала", dclink, null);
            }
            
			ISAPacket request = new SAPacket();
			ISAPacket response = new SAPacket();
			request.OperationCode = (int)Operations.USER_COMMAND;
			request.CommandMode2 = (int)Operations.FULL_REPORT;
			request.TerminalID = (string)input.TerminalID;
			int result = await Task.Run(() => dclink.Exchange(ref request, ref response, BaseTimeout));
			if (result != 0){
				throw new DCException("Ошибка при выполнении полного отчета", dclink, response);
            }
			dclink.Dispose();
			return response;
		}

		/// <summary>
		/// Also a USER_COMMAND operation. Unlike the two reports, it sets CommandMode besides
		/// CommandMode2.
		/// </summary>
		public async Task<object> CheckCopy(dynamic input) //USR 63 CM1=1 CM2=22 МВИ 7.9 
        {
            DCLink dclink = new DCLink();
			int resultInit = await Task.Run(() => dclink.InitResources());
			if (resultInit != 0){
				throw new DCException("Ошибка при инициализации терминала", dclink, null);
            }
            
			ISAPacket request = new SAPacket();
			ISAPacket response = new SAPacket();
			request.OperationCode = (int)Operations.USER_COMMAND;
			// The literal 1 is the only CommandMode value set anywhere in this class.
			request.CommandMode = 1;
			request.CommandMode2 = (int)Operations.CHECK_COPY;
			request.TerminalID = (string)input.TerminalID;
			int result = await Task.Run(() => dclink.Exchange(ref request, ref response, BaseTimeout));
			if (result != 0){
				throw new DCException("Ошибка при печати копии чека", dclink, response);
            }
			// As in every operation, the link is disposed only on the success path, just before
			// the response is returned.
			dclink.Dispose();
			return response;
		}
	}
}
