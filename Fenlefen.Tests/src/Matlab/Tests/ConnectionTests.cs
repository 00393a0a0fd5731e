using System;
using NUnit.Framework;

namespace Fenlefen.Matlab.Tests
{
	/// <summary>
	/// Unit tests for Matlab.Engine.
	/// </summary>
	[TestFixture]
	public class ConnectionTests
	{
		/// <summary>
		/// Opens a separate engine, not the shared one, so hiding the window and closing it do not
		/// disturb other fixtures.
		/// </summary>
		[Test()]
		public void OpenSetVisibilityClose()
		{
			Engine e = new Engine();

			Assert.IsTrue(e.Connected, "Unable to connect to Matlab.");
			// The parameterless constructor leaves BufferSize at zero, unlike the sized
			// constructor used in InteractionTests.
			Assert.AreEqual(0, e.BufferSize, "Buffer size isn't initialized to zero.");
			Assert.AreEqual(String.Empty, e.Result, "Result isn't initially empty.");
			Assert.IsTrue(e.Visible, "Window isn't visible when it should be.");
			e.Visible = false;
			Assert.IsFalse(e.Visible, "Window is visible when it shouldn't be.");
			e.Close();
			Assert.IsFalse(e.Connected, "Unable to close connection to Matlab.");
		}

		[Test()]
		public void MultipleConnections()
		{
			// String for a displaying "ans = 0"
			string ansZero = "ans = 0" + "\n";

			// String for a displaying "ans = 1"
			string ansOne = "ans = 1" + "\n";

			// Each engine gets its own 128-character buffer, enough for the short "ans =" outputs
			// below.
			Engine e1 = new Engine(128);
			Engine e2 = new Engine(128);

			// Threads seem to execute on separate instances, so no cross-talk.
			e1.Evaluate("0");
			// Evaluated right after e1 so that a shared output buffer would show e2's result in
			// e1.Result.
			e2.Evaluate("1");

			// Test results in each engine instance.
			Assert.AreEqual(ansZero, e1.Result, "First engine result buffer not expected value.");
			Assert.AreEqual(ansOne, e2.Result, "Second engine result buffer not expected value.");

			// Testing variables keeping and sending to second instance.
			e1.Evaluate("m = [0 1; 2 3];");
			// Only e1 defines m, so equal output means both connections see the same workspace
			// variables.
			Assert.AreEqual(e1.EvaluateToString("m"), e2.EvaluateToString("m"), "Two engine connections not consitent.");

			e1.Close();
			e2.Close();
		}

		[Test()]
		[ExpectedException(typeof(MatlabNotConnectedException))]
		public void NotConnected()
		{
			// Evaluating after Close() must throw MatlabNotConnectedException, which the attribute
			// above expects.
			Engine e = new Engine();
			e.Close();
			e.Evaluate("0");
		}
	}
}
