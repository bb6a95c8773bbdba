/*
 * Raised when script evaluation returns an error marker; as an ApplicationException it counts
 * among application failures.
 */
using System;

namespace Telrevex.ConnectionSettings
{

	public class AutoScriptEvaluationException : ApplicationException {

		public AutoScriptEvaluationException() : base() {
		}
		
		public AutoScriptEvaluationException(string str) : base(str) {
		}
		
		public AutoScriptEvaluationException(string str, Exception exc) : base(str, exc) {
		}
	}
}
