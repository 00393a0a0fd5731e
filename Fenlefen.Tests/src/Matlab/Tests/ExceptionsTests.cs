using System;
using NUnit.Framework;

namespace Fenlefen.Matlab.Tests
{
	/// <summary>
	/// Tests of valid exceptions thrown by <see cref="Engine"/>.
	/// </summary>
	[TestFixture]
	public class ExceptionsTests
	{
		/// <summary>
		/// One engine is shared by every test in the fixture, so no test may leave state the others
		/// depend on.
		/// </summary>
		[TestFixtureSetUp]
		public void Init()
		{
			e = new Engine();
		}
		/// <summary>
		/// Close runs once after all tests; the engine stays open across the whole fixture.
		/// </summary>
		[TestFixtureTearDown]
		public void Dispose()
		{
			e.Close();
		}
		
		/// <summary>
		/// Make sure that an exception is thrown when trying to get a matrix
		/// that has yet to be set.
		/// </summary>
		[Test, ExpectedException(typeof(MatlabGetVariableFailedException))]
		public void GetUndefinedMatrix()
		{
			Matrix m = e.GetMatrix("notamatrix");
		}
		/// <summary>
		/// Make sure that an exception is thrown when trying to get a matrix
		/// without a variable name.
		/// </summary>
		[Test, ExpectedException(typeof(MatlabGetVariableFailedException))]
		public void GetUnnamedMatrix()
		{
			// An empty variable name must fail just as an unknown one does, with the same
			// exception type.
			Matrix m = e.GetMatrix("");
		}
		
		/// <summary>
		/// Make sure that an exception is thrown when trying to set a matrix
		/// that has been disposed.
		/// </summary>
		[Test, ExpectedException(typeof(ObjectDisposedException))]
		public void SetDisposedMatrix()
		{
			// The matrix is disposed before use, so SetMatrix must check disposal before it
			// touches the engine.
			Matrix m = new Matrix(2, 2);
			m.Dispose();
			
			e.SetMatrix("disposedmatrix", m);
		}
		/// <summary>
		/// Make sure an exception is thrown when setting a matrix without a variable name.
		/// </summary>
		[Test, ExpectedException(typeof(MatlabPutVariableFailedException))]
		public void SetUnnamedMatrix()
		{
			Matrix m = new Matrix(2, 2);
			// A handler for the library's base exception catches it too.
			Assert.Catch<MatlabException>(delegate { e.SetMatrix("", m); });
			e.SetMatrix("", m);
		}
		
		private Engine e = null;
	}
}
