/*
 * Carries an operation's outcome to event handlers: a success flag and the exception behind a
 * failure, both exposed through read-only properties.
 */
using System;

namespace Singletons
{
	internal sealed class OperationResultEventArgs : EventArgs
	{
		internal bool Success;

		internal Exception Failure;

		public OperationResultEventArgs(bool success, Exception failure)
		{
			this.Success = success;
			this.Failure = failure;
		}

		public bool IsSuccessful
		{
			get
			{
				return this.Success;
			}
		}

		public Exception Error
		{
			get
			{
				return this.Failure;
			}
		}
	}
}
