namespace Tvsu.GenericPackageInstaller
{
	using System;
	using System.Collections;


	//! MyArrayComparer public class.
	/*!
		The class MyArrayComparer is used to sort strings in descending order, ignoring case.
	*/
	public class MyArrayComparer: IComparer
	{
        //! Compare public method.
        /*!
          This method is used to compare the objects.

          \param x is the object
          \param y is the object

        */
		public int Compare(object x, object y)
		{
			// Non-string or null arguments compare as equal (0).
			string xS= x as string;
			string yS= y as string;
			if(xS!= null && yS!= null)
			{
				// Negating the case-insensitive result sorts in descending order, so "b" comes
				// before "A".
				return - String.Compare(xS, yS, true);
			}
			else 
				return 0;
		}
	}

}
