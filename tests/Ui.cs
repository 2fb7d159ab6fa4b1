using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
	/// <summary>
	/// Drives the windows of a job as a user would: every modal window (message box or dialog)
	/// that opens while the job runs is recorded and handed to an answer, which closes it.
	/// </summary>
	static class Ui
	{
		/// <summary>
		/// Caption and text of each message box, and the title of each other modal window, in order.
		/// </summary>
		public static readonly List<string> Shown = new List<string>();

		public static void Run(Action job, params Func<Form, bool>[] answers)
		{
			Shown.Clear();
			int next = 0;
			HashSet<Form> seen = new HashSet<Form>();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form f in new List<Form>(OpenForms()))
				{
					if (!f.Visible || !f.Modal || seen.Contains(f))
					{
						continue;
					}
					seen.Add(f);
					Shown.Add(Describe(f));
					Func<Form, bool> answer = next < answers.Length ? answers[next++] : Reply(DialogResult.OK);
					answer(f);
				}
			};
			timer.Start();
			try
			{
				job();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
		}

		/// <summary>
		/// Runs the job and keeps answering until the predicate holds (for windows opened by other threads).
		/// </summary>
		public static void RunUntil(Action job, Func<bool> done, params Func<Form, bool>[] answers)
		{
			Run(delegate
			{
				job();
				DateTime end = DateTime.Now.AddSeconds(60);
				while (!done() && DateTime.Now < end)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
			}, answers);
		}

		public static Func<Form, bool> Reply(DialogResult result)
		{
			return delegate(Form f) { f.DialogResult = result; return true; };
		}

		/// <summary>
		/// Lets a dialog open, then acts on it (filling fields, pressing its buttons).
		/// </summary>
		public static Func<Form, bool> With(Action<Form> act)
		{
			return delegate(Form f) { act(f); return true; };
		}

		public static bool AnyShown(string text)
		{
			return Shown.Exists(delegate(string s) { return s.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0; });
		}

		private static IEnumerable<Form> OpenForms()
		{
			List<Form> forms = new List<Form>();
			foreach (Form f in Application.OpenForms)
			{
				forms.Add(f);
			}
			return forms;
		}

		private static string Describe(Form f)
		{
			FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return text == null ? f.Text : f.Text + ": " + text.GetValue(f);
		}

		/// <summary>
		/// A control of the form found by its name, at any depth.
		/// </summary>
		public static T Find<T>(Control parent, string name) where T : Control
		{
			Control[] found = parent.Controls.Find(name, true);
			return found.Length > 0 ? (T)found[0] : null;
		}

		/// <summary>
		/// A private field of a form (its controls and menu items), as the designer named it.
		/// </summary>
		public static T Field<T>(object owner, string name)
		{
			FieldInfo field = owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			return (T)field.GetValue(owner);
		}

		/// <summary>
		/// Calls a private method of a form, such as a click handler.
		/// </summary>
		public static object Call(object owner, string name, params object[] args)
		{
			MethodInfo method = owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
			try
			{
				return method.Invoke(owner, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}
	}
}
