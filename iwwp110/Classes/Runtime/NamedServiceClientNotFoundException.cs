/*
 * Signals that an assembly has no exported type with the requested service client name.
 */
using System;

namespace Tool.Classes.Runtime
{
	public class NamedServiceClientNotFoundException : Exception
	{
		public NamedServiceClientNotFoundException()
		{
		}
		public NamedServiceClientNotFoundException(string message) : base(message)
		{
		}

	}
}
