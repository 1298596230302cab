/*
 * Exception for parse failures; protected constructors mean only subclasses create instances.
 */
using System;

namespace AppCore
{
	public class ParseException:Exception
	{
		protected ParseException(string message):base(message)
		{
		}
		
		protected ParseException(string message,Exception inner): base(message,inner)
		{
		}
	}
	
}
