/*
 * These tests run each Library job against DCLink's static fields, which stand in for the
 * exchange. InitResourcesResult and ExchangeResult set the result codes that Init and the exchange
 * return, and LastRequest holds the packet that was sent, or null when nothing was sent. Inputs
 * are ExpandoObjects shaped like edge-js arguments, and jobs are called by name through
 * reflection.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using DualConnector;
using Xunit;

namespace Acquiring.Tests
{
	public class LibraryTests
	{
		readonly Library library = new Library();

		public LibraryTests()
		{
			// The fields are static, so they would carry over from one test to the next. xUnit
			// builds a new instance for each test, so this constructor resets them to success
			// codes with no request recorded.
			DCLink.InitResourcesResult = 0;
			DCLink.ExchangeResult = 0;
			DCLink.LastRequest = null;
		}

		// Inputs arrive as edge-js passes them: an ExpandoObject holding the JavaScript object's fields.
		static dynamic Input(params (string Key, object Value)[] fields)
		{
			IDictionary<string, object> input = new ExpandoObject();
			foreach (var f in fields) input[f.Key] = f.Value;
			return input;
		}

		static dynamic Payment(params (string Key, object Value)[] extra)
		{
			IDictionary<string, object> input = Input(("TerminalID", "00000001"), ("CurrencyCode", "643"), ("Amount", "10000"),
				("TerminalTrxID", 42), ("AuthorizationCode", "A1B2C3"), ("ReferenceNumber", "123456789012"),
				("VoidCreditAmount", ""), ("VoidCreditCount", ""));
			foreach (var f in extra) input[f.Key] = f.Value;
			return input;
		}

		Task<object> Run(string job, object input)
		{
			// The job name must match a public Library method, or GetMethod gives null.
			// ThrowsAsync over Run passes only when the job reports a DCException through its
			// task: a synchronous throw would come out of Invoke wrapped in a
			// TargetInvocationException.
			return (Task<object>)typeof(Library).GetMethod(job).Invoke(library, new[] { input });
		}

		/// <summary>
		/// Only Cancel and EmergencyCancel are expected to pass on the input's TerminalTrxID of 42;
		/// every other job sends 0.
		/// </summary>
		[Theory]
		[InlineData("TestConnection", 26, 0, 0, 0)]
		[InlineData("Sale", 1, 0, 0, 0)]
		[InlineData("Return", 29, 0, 0, 0)]
		[InlineData("Cancel", 4, 0, 0, 42)]
		[InlineData("EmergencyCancel", 53, 0, 0, 42)]
		[InlineData("Revision", 59, 0, 0, 0)]
		[InlineData("ShortReport", 63, 0, 20, 0)]
		[InlineData("FullReport", 63, 0, 21, 0)]
		[InlineData("CheckCopy", 63, 1, 22, 0)]
		public async Task JobSendsItsOperation(string job, int operation, int mode, int mode2, int trxId)
		{
			var response = (ISAPacket)await Run(job, Payment());

			var sent = DCLink.LastRequest;
			Assert.Equal(new object[] { operation, mode, mode2, trxId, "00000001" },
				new object[] { sent.OperationCode, sent.CommandMode, sent.CommandMode2, sent.TerminalTrxID, sent.TerminalID });
			Assert.Equal(operation, response.OperationCode);
		}

		[Fact]
		public async Task InitSetsChannelFromInput()
		{
			var link = (DCLink)await library.Init(Input(("nCOM", 3L), ("BaudRate", 115200L), ("TerminalID", "00000001")));

			// Only the first two values come from the input (nCOM 3 and BaudRate 115200). The test
			// expects the fixed 8, 0, 0, 0 after them.
			Assert.Equal(new long[] { 3, 115200, 8, 0, 0, 0 }, link.ChannelParams);
		}

		[Fact]
		public async Task InitWithoutPortThrows()
		{
			var e = await Assert.ThrowsAsync<DCException>(() => library.Init(Input(("nCOM", 0L), ("BaudRate", 115200L), ("TerminalID", "1"))));

			Assert.Null(e.Link.ChannelParams);
		}

		[Fact]
		public async Task InitResourcesFailureThrowsWithoutResponse()
		{
			DCLink.InitResourcesResult = 5;

			await Assert.ThrowsAsync<DCException>(() => library.Init(Input(("nCOM", 3L), ("BaudRate", 9600L), ("TerminalID", "1"))));
			// The failed Init leaves nothing to exchange with, so Sale must fail before any packet
			// is recorded and without a Response.
			var e = await Assert.ThrowsAsync<DCException>(() => Run("Sale", Payment()));
			Assert.Null(e.Response);
			Assert.Null(DCLink.LastRequest);
		}

		[Fact]
		public async Task ExchangeFailureThrowsWithResponse()
		{
			DCLink.ExchangeResult = 7;

			var e = await Assert.ThrowsAsync<DCException>(() => Run("Sale", Payment()));
			Assert.Equal(1, e.Response.OperationCode);
			Assert.NotNull(e.Link);
		}

		[Fact]
		public async Task OptionalFieldsCopiedOnlyWhenNonEmpty()
		{
			// Traced: AuthorizationCode "" gives null, ReferenceNumber is copied, Payment's
			// default VoidCreditAmount "" gives null, and VoidCreditCount "2" is copied.
			await Run("Return", Payment(("AuthorizationCode", ""), ("VoidCreditCount", "2")));
			var sent = DCLink.LastRequest;
			Assert.Equal(new[] { null, "123456789012", null, "2" },
				new[] { sent.AuthorizationCode, sent.ReferenceNumber, sent.VoidCreditAmount, sent.VoidCreditCount });

			await Run("Cancel", Payment(("AdditionalAmount", "500")));
			Assert.Equal("500", DCLink.LastRequest.AdditionalAmount);
		}
	}
}
