using System;
using System.Collections.Generic;
using System.IO;

namespace SoldeRia.FW
{
	/// <summary>
	/// Keeps the firewall rules in memory in their stored order, and reads and writes them as
	/// fixed-size FwRule records (the smfwrules file). List indices are the indices the rule list
	/// screen shows.
	/// </summary>
	public static class FwRuleController
	{
		private static List<FwRule> m_rules = new List<FwRule>();

		public static List<FwRule> GetRules()
		{
			return m_rules;
		}

		/// <summary>
		/// Replaces the rules with those of the file. A missing file gives the default rules.
		/// </summary>
		public static void LoadFirewallRulesFromFile(string path)
		{
			if (!File.Exists(path))
			{
				m_rules = DefaultRules();
				return;
			}

			byte[] data = File.ReadAllBytes(path);
			List<FwRule> rules = new List<FwRule>();
			int size = NewRule().GetSize();
			// One record per rule; a short tail is not a record.
			for (int offset = 0; offset + size <= data.Length; offset += size)
			{
				FwRule rule = NewRule();
				byte[] record = new byte[size];
				Array.Copy(data, offset, record, 0, size);
				rule.ByteArray = record;
				rule.Deserialize();
				rules.Add(rule);
			}
			m_rules = rules;
		}

		public static bool SaveFirewallRulesToFile(string path)
		{
			MemoryStream stream = new MemoryStream();
			foreach (FwRule rule in m_rules)
			{
				rule.Serialize();
				stream.Write(rule.ByteArray, 0, rule.ByteArray.Length);
			}
			return FileManagement.SaveFile(path, stream.ToArray(), FileMode.Create);
		}

		public static void AddRule(FwRule rule)
		{
			m_rules.Add(rule);
		}

		public static void ReplaceRule(int index, FwRule rule)
		{
			m_rules[index] = rule;
		}

		public static void DeleteRule(int index)
		{
			m_rules.RemoveAt(index);
		}

		public static void ToggleDisableRule(int index)
		{
			m_rules[index].disable = !m_rules[index].disable;
		}

		public static bool ContainsRuleNamed(string description)
		{
			foreach (FwRule rule in m_rules)
			{
				if (rule.description == description)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Replaces every rule with the factory rules and saves them to smfwrules.
		/// </summary>
		public static void LoadDefaultRules()
		{
			m_rules = DefaultRules();
			SaveFirewallRulesToFile(FileManagement.GetAbsolutePath("smfwrules"));
		}

		/// <summary>
		/// The factory rules: local, enabled, outbound to any address, allowing the services a
		/// phone needs when the level blocks by default (name lookup, web and mail).
		/// </summary>
		private static List<FwRule> DefaultRules()
		{
			List<FwRule> rules = new List<FwRule>();
			rules.Add(new FwRule(false, false, false, true, false, 53, 53, 0, 0, "DNS"));
			rules.Add(new FwRule(false, false, false, true, false, 80, 80, 0, 0, "Web (HTTP)"));
			rules.Add(new FwRule(false, false, false, true, false, 443, 443, 0, 0, "Secure Web (HTTPS)"));
			rules.Add(new FwRule(false, false, false, true, false, 25, 25, 0, 0, "Mail (SMTP)"));
			rules.Add(new FwRule(false, false, false, true, false, 110, 110, 0, 0, "Mail (POP3)"));
			rules.Add(new FwRule(false, false, false, true, false, 143, 143, 0, 0, "Mail (IMAP)"));
			return rules;
		}

		private static FwRule NewRule()
		{
			return new FwRule(false, false, false, false, false, 0, 0, 0, 0, string.Empty);
		}
	}
}
