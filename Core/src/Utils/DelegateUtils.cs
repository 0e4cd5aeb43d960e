/*
 * Shared do-nothing Action for callers that need a delegate argument.
 */
using System;

namespace Core.Utils
{
	public static class DelegateUtils
	{
		public static Action Void = () => { };
	}
}
