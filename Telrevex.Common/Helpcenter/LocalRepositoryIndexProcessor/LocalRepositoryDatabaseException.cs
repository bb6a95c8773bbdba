using System;

namespace Telrevex.Helpcenter.LocalRepositoryIndexProcessor
{
	/// <summary>
	/// This exception should be thrown when a DAO, DBOp or DBInitializer has a severe problem accesing the database.
	/// </summary>
	public class LocalRepositoryDatabaseException : ApplicationException
	{
		/// <summary>
		/// Derives from ApplicationException, unlike the download exceptions, so
		/// ApplicationException handlers also catch it.
		/// </summary>
		public LocalRepositoryDatabaseException()
		{
		}

		public LocalRepositoryDatabaseException(string message) : base(message)
		{
		}

		public LocalRepositoryDatabaseException(string message, Exception cause) : base(message, cause)
		{
		}
	}
}
