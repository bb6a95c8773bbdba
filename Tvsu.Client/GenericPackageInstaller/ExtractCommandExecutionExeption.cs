/*
 * Declares an ApplicationException subclass with empty, message, and message-plus-inner-exception
 * constructors.
 */
using System;

namespace Tvsu.GenericPackageInstaller
{
	public class ExtractCommandExecutionExeption : System.ApplicationException
	{
		public ExtractCommandExecutionExeption()
		{
		}

		public ExtractCommandExecutionExeption(String str) : base(str)
		{
		}

		public ExtractCommandExecutionExeption(String str,Exception exc) : base(str,exc)
		{
		}

	}
}
