/*
 * Named parameter values keyed by string, with a prefix character and declared parameter update
 * stages.
 */
using System.Collections.Generic;

namespace ZALLENIX.MelnoFen.Db
{
	public class KeyValueParameters : Dictionary<string, object>
	{
		public enum EParameterUpdateType
		{
			None = 0,
			InputBeforeRun = 1,
			OutputBeforeRun = 2,
			OutputAfterRun = 3,
		}

		public char ParamPrefix { get; set; }
	}
}
