using System;

namespace SoldeRia.FW
{
	/// <summary>
	/// The wizard's callback: receives the rule the user finished.
	/// </summary>
	public delegate void ReturnRule(FirewallRule rule);

	/// <summary>
	/// The level FWModule applies; the values are those of FirewallLevels.
	/// </summary>
	public enum FIREWALL_SETTING
	{
		Allow = 0,
		Low = 1,
		High = 2
	}
}
