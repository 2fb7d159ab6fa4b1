/*
 * Converts between raw backup text and Pocket Outlook items, in both directions. On import,
 * GetAllVCards and GetAllVCalendars cut the text into BEGIN/END blocks. GetAllContacts and
 * GetAllAppointments parse those blocks into Contact and Appointment objects, and AddContacts and
 * AddAppointments write them into an OutlookSession. Each stage takes the list the previous one
 * returned. On export, ContactToVCard and AppointmentToVCalendar write vCard 2.1 and vCalendar 1.0
 * text in the same line format the parsers read. No state is kept between calls, and every method
 * except ParseFile is static. AddContacts uses ContactToVCard output to detect duplicates, so
 * changing the export format changes which contacts count as duplicates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Microsoft.WindowsMobile.PocketOutlook;
using System.Text.RegularExpressions;

namespace SoldeRia.BR
{
	/// <summary>
	/// Holds only static conversion helpers plus a parameterless constructor; there are no fields,
	/// so calls from different places do not affect each other.
	/// </summary>
	class vCardManager
	{
		/// <summary>
		/// Line type read from a TEL parameter. Unknown is used when no VOICE or FAX is given, and
		/// AssignTelephoneNumber files Unknown numbers in the voice slots.
		/// </summary>
		private enum PhoneType
		{
			Voice,
			Fax,
			Unknown
		}

		private enum PhoneLocations
		{
			Work,
			Cell,
			Home,
			Pager,
			Unknown
		}

		public vCardManager()
		{
		}

		public int ParseFile(string filename)
		{
			int error = 0;

			return error;
		}

		/// <summary>
		/// Returns exactly one Contact per input string, in input order. There is no per-item
		/// catch, so an exception from VCardToContact ends the whole call.
		/// </summary>
		public static List<Contact> GetAllContacts(List<string> vcards)
		{
			List<Contact> contacts = new List<Contact>();
			Contact c;

			foreach (string s in vcards)
			{
				c = VCardToContact(s);
				contacts.Add(c);
			}

			return contacts;
		}

		/// <summary>
		/// One vCalendar string can yield several appointments, one per VEVENT plus extra copies
		/// made for recurrence rules, so the results are flattened with AddRange rather than added
		/// one by one.
		/// </summary>
		public static List<Appointment> GetAllAppointments(List<string> vcalendars)
		{
			List<Appointment> appointments = new List<Appointment>();
			List<Appointment> appts;

			foreach (string s in vcalendars)
			{
				appts = VCalendarToAppointments(s);
				appointments.AddRange(appts);
			}

			return appointments;
		}

		/// <summary>
		/// Adds every appointment without any duplicate check, unlike AddContacts. A failed add is
		/// logged and skipped, so the returned count is the number of successful adds, not the list
		/// length.
		/// </summary>
		public static int AddAppointments(OutlookSession os, List<Appointment> appointments)
		{
			int cnt = 0;

			foreach (Appointment a in appointments)
			{
				try
				{
					os.Appointments.Items.Add(a);
					cnt++;
				}
				catch (Exception e)
				{
					FileManagement.Log("vCardmanager-AddAppointment ex: ", e.Message);
				}
			}

			return cnt;
		}

		/// <summary>
		/// A contact is skipped when AlreadyIncluded finds a match in the session's contact folder.
		/// Otherwise it is added, and a failure is logged without stopping the loop. The return
		/// value counts only successful adds.
		/// </summary>
		public static int AddContacts(OutlookSession os, List<Contact> contacts)
		{
			int cnt = 0;

			foreach (Contact c in contacts)
			{
				if (!AlreadyIncluded(os.Contacts.Items, c))
				{
					try
					{
						os.Contacts.Items.Add(c);
						cnt++;
					}
					catch (Exception e)
					{
						FileManagement.Log("vCardmanager-AddContacts ex: ", e.Message);
					}
				}
			}

			return cnt;
		}

		/// <summary>
		/// A contact counts as present if one has the same FileAs and the same vCard.
		/// </summary>
		public static bool AlreadyIncluded(ContactCollection cc, Contact contact)
		{
			// Scans the whole folder for every candidate, so the cost grows with folder size times
			// the number of contacts imported.
			foreach (Contact c in cc)
			{
				// The cheap FileAs comparison runs first, and && short-circuits, so both vCard
				// strings are built only for contacts with the same FileAs.
				if (c.FileAs == contact.FileAs && ContactToVCard(c) == ContactToVCard(contact))
					return true;
			}

			return false;
		}

		public static List<string> GetAllVCards(string rawBackup)
		{
			List<string> vcards = new List<string>();

			// The lazy .+? with Singleline lets a match span line breaks but stop at the first
			// END:VCARD, so back-to-back cards become separate entries. Matching ignores case.
			// Text outside any block is ignored, and a BEGIN with no END yields nothing.
			Regex r = new Regex("BEGIN:VCARD(.+?)END:VCARD", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			for (Match m = r.Match(rawBackup); m.Success; m = m.NextMatch())
			{
				// Group 1 is the text between the markers, without BEGIN:VCARD and END:VCARD, so
				// each entry usually starts and ends with a line break.
				string text = m.Groups[1].Captures[0].ToString();
				vcards.Add(text);
			}

			return vcards;
		}

		public static List<string> GetAllVCalendars(string rawBackup)
		{
			List<string> vcalendars = new List<string>();

			// A calendar holding several VEVENTs stays one string here; VCalendarToAppointments
			// splits it into events later.
			Regex r = new Regex("BEGIN:VCALENDAR(.+?)END:VCALENDAR", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			for (Match m = r.Match(rawBackup); m.Success; m = m.NextMatch())
			{
				string text = m.Groups[1].Captures[0].ToString();
				vcalendars.Add(text);
			}

			return vcalendars;
		}

		/// <summary>
		/// This routine has some pretty boneheaded parsing constructs - doesn't do any error checking, just assumes
		/// that things are right, and it probably doesn't handle lowercase/uppercase very gracefully.
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		private static Contact VCardToContact(string v)
		{
			// Single-value fields such as nickname, job title and note take the value of the last
			// matching line. Phones, emails and addresses fill the first empty slot instead.
			Contact new_contact = new Contact(); // contact

			// replace CR's with just LF's
			v = Regex.Replace(v, "\r\n", "\n");
			// Every line ending is now one "\n", so the split below works for CRLF, CR-only and
			// LF-only input.
			v = Regex.Replace(v, "\r", "\n");

			// create a string array with the original contact lines
			String[] contactLines = v.Split('\n');

			// parse each observation line
			for (int i = 0; i < contactLines.Length; ++i)
			{
				// don't bother with empty lines
				if (contactLines[i].Length <= 1)
					continue;

				// The lowercase copy is used only for the prefix tests. Values are cut from the
				// original line, so their case is kept. A line that starts with none of the
				// prefixes, such as the continuation of a folded value, is ignored.
				string cline = contactLines[i].ToLower();
				if (cline.StartsWith("tel;"))
				{
					// Group 1 and group 2 hold up to two parameters, and group 3 holds the number
					// after the colon. Because group 1 is lazy, "TEL;VOICE:123" gives an empty
					// group 1 and "VOICE" in group 2. "TEL;WORK;VOICE:123" gives "WORK" and
					// "VOICE". A line with three or more parameters does not match, so its number
					// is not stored.
					Match m = Regex.Match(contactLines[i], @"TEL;([A-Za-z=]*?)[;,]?([A-Za-z=]*?):(.*)", RegexOptions.IgnoreCase);
					if (m.Success)
					{
						// Upper-casing here lets AssignTelephoneNumber compare against upper-case
						// labels only.
						string location = m.Groups[1].Captures[0].ToString().ToUpper();
						string lineType = m.Groups[2].Captures[0].ToString().ToUpper();
						string number = m.Groups[3].Captures[0].ToString();

						AssignTelephoneNumber(ref new_contact, location, lineType, number);
					}
				}
				else if (cline.StartsWith("adr;"))
				{
					// Group 1 is greedy, so it runs to the last colon on the line. The address
					// text after that colon must not contain a colon.
					Match m = Regex.Match(contactLines[i], @"ADR;(.*):(.*)", RegexOptions.IgnoreCase);
					if (m.Success)
					{
						string location = m.Groups[1].Captures[0].ToString().ToUpper();
						// Keeps only the last four characters of the parameter text, so "HOME" and
						// "TYPE=HOME" both become "HOME". A parameter shorter than four characters
						// is kept whole.
						location = location.Substring(Math.Max(0, location.Length - 4));

						string raw_address = m.Groups[2].Captures[0].ToString();

						// The ADR value has seven parts: PO box, extended address, street, city,
						// region, postal code and country. Parts 2 to 6 are used. A value with
						// fewer than seven parts is dropped.
						string[] addrParts = raw_address.Split(';');
						if (addrParts.Length >= 7)
						{
							// A HOME address always fills the home fields. An address with no
							// parameter fills them only while HomeAddressState is still empty. Any
							// other address goes to the other-address fields, but only if no other
							// street has been set yet.
							if ((location == "HOME") || ((location.Length == 0) && (new_contact.HomeAddressState.Length == 0)))
							{
								// home address
								new_contact.HomeAddressStreet = addrParts[2];
								new_contact.HomeAddressCity = addrParts[3];
								new_contact.HomeAddressState = addrParts[4];
								new_contact.HomeAddressPostalCode = addrParts[5];
								new_contact.HomeAddressCountry = addrParts[6];
							}
							else if (new_contact.OtherAddressStreet.Length == 0)
							{
								// other address
								new_contact.OtherAddressStreet = addrParts[2];
								new_contact.OtherAddressCity = addrParts[3];
								new_contact.OtherAddressState = addrParts[4];
								new_contact.OtherAddressPostalCode = addrParts[5];
								new_contact.OtherAddressCountry = addrParts[6];
							}
						}
					}
				}
				else if (cline.StartsWith("email"))
				{
					// Takes everything after the first colon. Parameters such as PREF or INTERNET
					// are ignored.
					Match m = Regex.Match(contactLines[i], @"EMAIL.*?:(.*)", RegexOptions.IgnoreCase);
					if (m.Success)
					{
						string email = m.Groups[1].Captures[0].ToString();
						// "=40" is the quoted-printable form of "@". It is decoded only when the
						// value has no literal "@" already.
						bool hasAt = Regex.IsMatch(email, @"(.*)@(.*)");

						if (!hasAt)
							email = email.Replace("=40", "@");

						// Emails fill slots 1 to 3 in file order, and a fourth or later address is
						// discarded.
						if (new_contact.Email1Address.Length == 0)
						{
							new_contact.Email1Address = email;
						}
						else if (new_contact.Email2Address.Length == 0)
						{
							new_contact.Email2Address = email;
						}
						else if (new_contact.Email3Address.Length == 0)
						{
							new_contact.Email3Address = email;
						}
					}
				}
				else if (cline.StartsWith("n:") || cline.StartsWith("n;"))
				{
					// With parameters ("N;...:value"), the value starts after the first colon. A
					// plain "N:" line is cut after its first two characters. Both paths then split
					// the value into family, given, middle, prefix and suffix.
					Match m = Regex.Match(contactLines[i], @"n;(.*):(.*)", RegexOptions.IgnoreCase);
					string[] contactRaw;

					if (m.Success)
					{
						int loc = contactLines[i].IndexOf(":");
						string temp1 = contactLines[i].Substring(loc + 1);
						contactRaw = temp1.Split(';');
					}
					else
					{
						string temp1 = contactLines[i].Substring(2);
						contactRaw = temp1.Split(';');
					}

					// An empty component leaves the existing property unchanged. For example,
					// "N:Last;First;;Pre;Suf" sets LastName, FirstName, Title and Suffix but not
					// MiddleName. The prefix component goes to Title, not JobTitle.
					int end = contactRaw.Length;
					if (end > 0 && contactRaw[0].Length > 0)
					{
						new_contact.LastName = contactRaw[0];
					}
					if (end > 1 && contactRaw[1].Length > 0)
					{
						new_contact.FirstName = contactRaw[1];
					}
					if (end > 2 && contactRaw[2].Length > 0)
					{
						new_contact.MiddleName = contactRaw[2];
					}
					if (end > 3 && contactRaw[3].Length > 0)
					{
						new_contact.Title = contactRaw[3];
					}
					if (end > 4 && contactRaw[4].Length > 0)
					{
						new_contact.Suffix = contactRaw[4];
					}
				}
				else if (cline.StartsWith("nickname:"))
				{
					// The prefix test ignores case, but the cut uses only the prefix length, so
					// any spelling of the prefix is removed and the value keeps its original case.
					new_contact.Nickname = contactLines[i].Substring("nickname:".Length);
				}
				else if (cline.StartsWith("org:"))
				{
					// Group 1 is greedy and the rest of the pattern can match empty, so group 1
					// holds all the text after "ORG:". That text is used only when no semicolon is
					// present.
					Match m = Regex.Match(contactLines[i], @"ORG:(.*)([;]?)(.*?)", RegexOptions.IgnoreCase);
					if (m.Success)
					{
						int org_loc = contactLines[i].IndexOf(":");
						string org_rhs = contactLines[i].Substring(org_loc + 1);
						string[] org_rhs_raw = org_rhs.Split(';');

						// "ORG:Company;Dept" gives a company and a department. Any third part is
						// ignored.
						if (org_rhs_raw.Length > 1)
						{
							new_contact.CompanyName = org_rhs_raw[0];
							new_contact.Department = org_rhs_raw[1];
						}
						else
						{
							new_contact.CompanyName = m.Groups[1].Captures[0].ToString();
						}
					}
				}
				else if (cline.StartsWith("title:"))
				{
					// TITLE maps to JobTitle. The Title property is reserved for the name prefix
					// taken from the N line.
					new_contact.JobTitle = contactLines[i].Substring("title:".Length);
				}
				else if (cline.StartsWith("note:"))
				{
					new_contact.Body = contactLines[i].Substring("note:".Length);
				}
				else if (cline.StartsWith("note;encoding=quoted-printable:"))
				{
					string temp2 = contactLines[i].Substring("note;encoding=quoted-printable:".Length);
					// Decodes only the three sequences that ContactToVCard writes. "=3D" is
					// decoded last so that text which was literally "=0D" round-trips: it was
					// written as "=3D0D", contains no "=0D", and becomes "=0D" again.
					new_contact.Body = temp2.Replace("=0D", "\r").Replace("=0A", "\n").Replace("=3D", "=");
				}
				else if (cline.StartsWith("bday:"))
				{
					try
					{
						// Accepts both "yyyy-MM-dd" and "yyyyMMdd"; any time part after the date
						// is ignored.
						Match m = Regex.Match(contactLines[i], @"BDAY:(\d{4})-?(\d{2})-?(\d{2}).*", RegexOptions.IgnoreCase);
						if (m.Success)
						{
							string year = m.Groups[1].Captures[0].ToString();
							string month = m.Groups[2].Captures[0].ToString();
							string day = m.Groups[3].Captures[0].ToString();

							// A date that does not exist, such as month 13, makes the DateTime
							// constructor throw. The empty catch below then leaves Birthday
							// unchanged.
							DateTime birthday = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));

							new_contact.Birthday = birthday;
						}
					}
					catch (Exception)
					{
					}
				}
			}//end of contactLines.Length for loop 0=<i<length of file

			return new_contact;
		}

		/// <summary>
		/// An empty number changes nothing. "TYPE=" prefixes are stripped first, so vCard 3.0 style
		/// parameters reach the same comparisons as 2.1 style ones.
		/// </summary>
		private static bool AssignTelephoneNumber(ref Contact c, string location, string lineType, string number)
		{
			if (number.Length > 0)
			{
				if (location.StartsWith("TYPE="))
				{
					location = location.Substring("TYPE=".Length);
				}

				if (lineType.StartsWith("TYPE="))
				{
					lineType = lineType.Substring("TYPE=".Length);
				}

				PhoneType p_type = PhoneType.Unknown;
				if (lineType.Length > 0)
				{
					switch (lineType)
					{
						case "VOICE":
							p_type = PhoneType.Voice;
							break;
						case "FAX":
							p_type = PhoneType.Fax;
							break;
						// A location word in the second parameter becomes the location when the
						// first is empty. When the first is VOICE or FAX, the two swap roles, so
						// "TEL;FAX;HOME:..." is filed as a home fax.
						case "CELL":
						case "HOME":
						case "WORK":
						case "PAGE":
							{
								if (location.Length == 0)
								{
									location = lineType;
								}
								else
								{
									switch (location)
									{
										case "VOICE":
											{
												location = lineType;
												p_type = PhoneType.Voice;
												break;
											}
										case "FAX":
											{
												location = lineType;
												p_type = PhoneType.Fax;
												break;
											}
									}
								}

								break;
							}
						default:
							break;
					}
				}

				// A number with no location is filed as work. For example, "TEL;VOICE:123" ends up
				// as a business telephone number.
				if (location.Length == 0)
				{
					location = "WORK";
				}


				// Any location other than the four cases below leaves the contact unchanged.
				switch (location)
				{
					case "WORK":
						{
							// A fax fills the single fax slot only while it is empty, so the first
							// fax wins. Voice and Unknown numbers fill the first and then the
							// second business number, and a third is dropped.
							switch (p_type)
							{
								case PhoneType.Fax:
									{
										if (c.BusinessFaxNumber == string.Empty)
										{
											c.BusinessFaxNumber = number;
										}
									}
									break;
								default:
									{
										if (c.BusinessTelephoneNumber == string.Empty)
										{
											c.BusinessTelephoneNumber = number;
										}
										else if (c.Business2TelephoneNumber == string.Empty)
										{
											c.Business2TelephoneNumber = number;
										}
									}
									break;
							}

							break;
						}
					case "HOME":
						{
							// Home numbers follow the same rule as work numbers: the first fax
							// wins, then voice numbers fill home and home 2.
							switch (p_type)
							{
								case PhoneType.Fax:
									{
										if (c.HomeFaxNumber == string.Empty)
										{
											c.HomeFaxNumber = number;
										}
									}
									break;
								default:
									{
										if (c.HomeTelephoneNumber == string.Empty)
										{
											c.HomeTelephoneNumber = number;
										}
										else if (c.Home2TelephoneNumber == string.Empty)
										{
											c.Home2TelephoneNumber = number;
										}
									}
									break;
							}

							break;
						}
					case "CELL":
						{
							// Mobile numbers fill mobile, then car. After that, each further
							// number overwrites the radio slot, so the last one is kept.
							if (c.MobileTelephoneNumber == string.Empty)
							{
								c.MobileTelephoneNumber = number;
							}
							else if (c.CarTelephoneNumber == string.Empty)
							{
								c.CarTelephoneNumber = number;
							}
							else
							{
								c.RadioTelephoneNumber = number;
							}

							break;
						}
					case "PAGER":
						{
							// Overwritten each time, so the last pager line wins.
							c.PagerNumber = number;
							break;

						}
				}
			}

			return false;
		}

		/// <summary>
		/// The fields are written in a fixed order with "\n" line endings. AlreadyIncluded compares
		/// these strings directly, so reordering or reformatting lines changes which contacts count
		/// as duplicates.
		/// </summary>
		public static string ContactToVCard(Contact c)
		{
			StringBuilder newContact = new StringBuilder();

			newContact.Append("BEGIN:VCARD\n");
			newContact.Append("VERSION:2.1\n");

			// name
			if (c.LastName != string.Empty || c.FirstName != string.Empty || c.MiddleName != string.Empty || c.Title != string.Empty || c.Suffix != string.Empty)
			{
				// Component order matches the order VCardToContact reads from N lines, so the name
				// fields round-trip.
				newContact.Append(string.Format("N:{0};{1};{2};{3};{4}\n", c.LastName, c.FirstName, c.MiddleName, c.Title, c.Suffix));

				//fullname
				newContact.Append("FN:");
				if (c.Title.Length > 0)
				{
					newContact.Append(c.Title + " ");
				}
				if (c.FirstName.Length > 0)
				{
					newContact.Append(c.FirstName + " ");
				}
				if (c.MiddleName.Length > 0)
				{
					newContact.Append(c.MiddleName + " ");
				}
				if (c.LastName.Length > 0)
				{
					newContact.Append(c.LastName + " ");
				}
				if (c.Suffix.Length > 0)
				{
					newContact.Append(c.Suffix);
				}
				newContact.Append("\n");
			}

			//nickname
			if (c.Nickname != string.Empty)
			{
				newContact.Append(string.Format("NICKNAME:{0}\n", c.Nickname));
			}

			// company/dept
			if (c.CompanyName != string.Empty || c.Department != string.Empty)
			{
				newContact.Append("ORG:");
				if (c.CompanyName != string.Empty && c.Department != string.Empty)
				{
					newContact.Append(c.CompanyName + ";" + c.Department);
				}
				else if (c.CompanyName != string.Empty)
				{
					newContact.Append(c.CompanyName);
				}
				else
				{
					newContact.Append(c.Department);
				}
				newContact.Append("\n");
			}

			//title
			if (c.JobTitle != string.Empty)
			{
				newContact.Append(string.Format("TITLE:{0}\n", c.JobTitle));
			}

			// home phone
			if (c.HomeTelephoneNumber != String.Empty)
			{
				// The HOME/CELL/WORK and VOICE/FAX labels map back to the same slots in
				// AssignTelephoneNumber. The two home numbers share a label, and the parser fills
				// the first slot and then the second, so their order survives.
				newContact.Append(string.Format("TEL;HOME;VOICE:{0}\n", c.HomeTelephoneNumber));
			}

			// home2 phone
			if (c.Home2TelephoneNumber != String.Empty)
			{
				newContact.Append(string.Format("TEL;HOME;VOICE:{0}\n", c.Home2TelephoneNumber));
			}

			// mobile phone
			if (c.MobileTelephoneNumber != String.Empty)
			{
				newContact.Append(string.Format("TEL;CELL;VOICE:{0}\n", c.MobileTelephoneNumber));
			}

			// business phone
			if (c.BusinessTelephoneNumber != String.Empty)
			{
				newContact.Append(string.Format("TEL;WORK;VOICE:{0}\n", c.BusinessTelephoneNumber));
			}

			// business phone 2
			if (c.Business2TelephoneNumber != String.Empty)
			{
				newContact.Append(string.Format("TEL;WORK;VOICE:{0}\n", c.Business2TelephoneNumber));
			}


			// fax home
			if (c.HomeFaxNumber != String.Empty)
			{
				newContact.Append(string.Format("TEL;HOME;FAX:{0}\n", c.HomeFaxNumber));
			}

			// fax business
			if (c.BusinessFaxNumber != String.Empty)
			{
				newContact.Append(string.Format("TEL;WORK;FAX:{0}\n", c.BusinessFaxNumber));
			}

			// pager
			if (c.PagerNumber != String.Empty)
			{
				// On import this reads as location PAGER with type VOICE (after upper-casing), so
				// the number goes back to PagerNumber.
				newContact.Append(string.Format("TEL;PAGER;Voice:{0}\n", c.PagerNumber));
			}

			// home address
			if (c.HomeAddressStreet != String.Empty)
			{
				// The two leading empty fields stand for PO box and extended address, so the
				// street lands at index 2, where VCardToContact reads it.
				newContact.Append(string.Format("ADR;HOME:;;{0};{1};{2};{3};{4}\n", c.HomeAddressStreet, c.HomeAddressCity, c.HomeAddressState, c.HomeAddressPostalCode, c.HomeAddressCountry));
			}

			// other address
			if (c.OtherAddressStreet != String.Empty)
			{
				// Written with the WORK parameter. VCardToContact sends any non-HOME address to
				// the other-address fields while they are empty.
				newContact.Append(string.Format("ADR;WORK:;;{0};{1};{2};{3};{4}\n", c.OtherAddressStreet, c.OtherAddressCity, c.OtherAddressState, c.OtherAddressPostalCode, c.OtherAddressCountry));
			}

			// business address
			if (c.BusinessAddressStreet != String.Empty)
			{
				newContact.Append(string.Format("ADR;WORK:;;{0};{1};{2};{3};{4}\n", c.BusinessAddressStreet, c.BusinessAddressCity, c.BusinessAddressState, c.BusinessAddressPostalCode, c.BusinessAddressCountry));
			}

			// email
			if (c.Email1Address != String.Empty)
			{
				// The first address carries PREF;INTERNET. The parser ignores parameters and fills
				// email slots in line order, so the order of the three addresses survives.
				newContact.Append(string.Format("EMAIL;PREF;INTERNET:{0}\n", c.Email1Address));
			}
			if (c.Email2Address != String.Empty)
			{
				newContact.Append(string.Format("EMAIL:{0}\n", c.Email2Address));
			}
			if (c.Email3Address != String.Empty)
			{
				newContact.Append(string.Format("EMAIL:{0}\n", c.Email3Address));
			}

			// note
			if (c.Body != String.Empty)
			{
				// A note with line breaks is written quoted-printable, so that it stays on one line.
				if (Regex.Match(c.Body, @"[\r\n]").Success)
					newContact.Append(string.Format("NOTE;ENCODING=QUOTED-PRINTABLE:{0}\n", c.Body.Replace("=", "=3D").Replace("\r", "=0D").Replace("\n", "=0A")));
				else
					newContact.Append(string.Format("NOTE:{0}\n", c.Body));
			}

			// birthday - only export birthdays between 1900 and 2999
			if (c.Birthday.Year >= 1900 && c.Birthday.Year <= 2999)
			{
				// The dashed format matches the BDAY pattern in VCardToContact.
				newContact.Append(string.Format("BDAY:{0}\n", c.Birthday.ToString("yyyy-MM-dd")));
			}

			newContact.Append("END:VCARD\n");

			return newContact.ToString();
		}

		/// <summary>
		/// Writes one VEVENT inside a VCALENDAR 1.0 wrapper, with "\n" line endings. The output
		/// ends with a blank line, so several results can be concatenated and still split cleanly
		/// by GetAllVCalendars.
		/// </summary>
		public static string AppointmentToVCalendar(Appointment app)
		{
			StringBuilder newEvent = new StringBuilder();
			String tempString;
			// The date and the time are wrapped as "<date>T<time>Z". They are taken from Start and
			// End without conversion.
			const string DATEFORMAT = "{0}T{1}Z";

			// format the appointment start and end times
			string fStart = DATEFORMAT;
			// The time keeps its colons, giving "yyyyMMddTHH:mm:ssZ". VDateToDateTime still reads
			// this, because its pattern allows any characters between the two-digit time groups.
			string startTime = String.Format(fStart, app.Start.ToString("yyyyMMdd"), app.Start.ToString("HH:mm:ss"));

			string fEnd = DATEFORMAT;
			string endTime = String.Format(fEnd, app.End.ToString("yyyyMMdd"), app.End.ToString("HH:mm:ss"));

			newEvent.Append("BEGIN:VCALENDAR\n");
			newEvent.Append("VERSION:1.0\n");
			newEvent.Append("BEGIN:VEVENT\n");

			// event category
			if (app.Categories.Length > 0)
			{
				newEvent.Append(string.Format("CATEGORIES:{0}\n", app.Categories));
			}

			// busy status
			newEvent.Append(string.Format("STATUS:{0}\n", app.BusyStatus.ToString()));

			// event start time
			if (startTime.Length > 0)
			{
				if (app.AllDayEvent)
				{
					// An all-day event starts at midnight on its start date.
					startTime = String.Format(fStart, app.Start.ToString("yyyyMMdd"), "00:00:00");
				}

				newEvent.Append(string.Format("DTSTART:{0}\n", startTime));
			}

			// event end time
			if (endTime.Length > 0)
			{
				if (app.AllDayEvent)
				{
					// An all-day event ends at midnight one day after the start, which makes End
					// minus Start exactly 24 hours. That is the span VCalendarToAppointments
					// treats as all-day.
					DateTime allDayEnd = app.Start.AddDays(1);
					endTime = String.Format(fStart, allDayEnd.ToString("yyyyMMdd"), "00:00:00");
				}

				newEvent.Append(string.Format("DTEND:{0}\n", endTime));
			}

			// event subject
			if (app.Subject.Length > 0)
			{
				newEvent.Append(string.Format("SUMMARY:{0}\n", app.Subject));
			}

			// event notes
			if (app.Body.Length > 0)
			{
				if (Regex.Match(app.Body, @"\r\n", RegexOptions.IgnoreCase).Success)
				{
					tempString = app.Body;
					// Each CRLF becomes " =0D=0A= " so the description stays on one line.
					// VCalendarToAppointments turns "=0D=0A=" back into CRLF.
					tempString = Regex.Replace(tempString, @"\r\n", " =0D=0A= ", RegexOptions.IgnoreCase);
					newEvent.Append(string.Format("DESCRIPTION;ENCODING=QUOTED-PRINTABLE:{0}\n", tempString));
				}
				else
				{
					newEvent.Append(string.Format("DESCRIPTION:{0}\n", app.Body));
				}
			}

			// event location
			if (app.Location.Length > 0)
			{
				tempString = app.Location;
				if (Regex.Match(tempString, @"\n").Success)
				{
					// CRLF is replaced before LF so that each line break becomes exactly one
					// space.
					tempString = Regex.Replace(tempString, @"\r\n", " ");
					tempString = Regex.Replace(tempString, @"\n", " ");
				}
				newEvent.Append(string.Format("LOCATION:{0}\n", tempString));
			}

			/* Rules */
			if (app.IsRecurring)
			{
				// Writes the vCalendar 1.0 basic rule syntax: a type letter with an interval, then
				// modifiers, then the end from GetRuleExpiration. For example, every 2 days for 5
				// times gives "RRULE:D2 #5". Weekly on Monday and Wednesday with no end gives
				// "RRULE:W1 MO WE #0".
				AppointmentRecurrence ar = app.RecurrencePattern;

				// Any exception while writing the rule is swallowed. Whatever part of the RRULE
				// line was already appended stays in the output.
				try
				{
					switch (ar.RecurrenceType)
					{
						case RecurrenceType.Daily:
							{
								newEvent.Append("RRULE:D");
								newEvent.Append(ar.Interval + " ");
								newEvent.Append(GetRuleExpiration(ar));
								break;
							}
						case RecurrenceType.Weekly:
							{
								newEvent.Append("RRULE:W");
								newEvent.Append(ar.Interval + " ");
								// DaysOfWeekMask.ToString lists the set flags separated by commas,
								// for example "Monday, Wednesday". GetDayMask shortens that to "MO
								// WE".
								newEvent.Append(GetDayMask(ar.DaysOfWeekMask.ToString()) + " ");
								newEvent.Append(GetRuleExpiration(ar));
								break;
							}
						case RecurrenceType.Monthly:
						case RecurrenceType.MonthByNumber:
							{
								newEvent.Append("RRULE:M");
								// A nonzero DayOfMonth gives "MD<interval> <day>", for example
								// "MD1 15" for the 15th of every month. Otherwise the rule is
								// "MP<interval> <instance>+ <days>", using the numeric value of
								// the week instance.
								if (ar.DayOfMonth != 0)
								{
									// by day
									newEvent.Append("D" + ar.Interval + " ");
									newEvent.Append(Convert.ToString(ar.DayOfMonth) + " ");
								}
								else
								{
									// by week and day
									newEvent.Append("P" + ar.Interval + " ");
									newEvent.Append(Convert.ToString((Int32)ar.Instance) + "+ ");
									newEvent.Append(GetDayMask(ar.DaysOfWeekMask.ToString()) + " ");
								}
								newEvent.Append(GetRuleExpiration(ar));
								break;
							}
						case RecurrenceType.Yearly:
							{
								newEvent.Append("RRULE:Y");

								if ((int)ar.MonthOfYear != -1)
								{
									// Writes "YM1" followed by the numeric month, which
									// ApplyRRuleToAppointment parses back into a Month value.
									newEvent.Append("M1 ");
									newEvent.Append(Convert.ToString((int)ar.MonthOfYear) + " ");
								}
								else
								{
									newEvent.Append("D1 ");
									DateTime firstDay = new DateTime(DateTime.Now.Year, 1, 1);
									DateTime date = new DateTime(DateTime.Now.Year, (int)ar.MonthOfYear, ar.DayOfMonth);
									TimeSpan ts = date.Subtract(firstDay);

									Int32 dayOfYear = ts.Days + 1;

									newEvent.Append(Convert.ToString(dayOfYear) + " ");
								}

								newEvent.Append(GetRuleExpiration(ar));
								break;
							}
					}
				}
				catch { }
			}

			/* Alarm */
			if (app.ReminderSet)
			{
				// The alarm time is Start minus the reminder minutes. For example, 15 minutes
				// before a 09:00 start gives 08:45.
				double timeAmt = Convert.ToDouble(app.ReminderMinutesBeforeStart);
				DateTime reminderTime = app.Start.Subtract(TimeSpan.FromMinutes(timeAmt));
				// An audio alarm is written only when GetAudioType recognises the sound file;
				// otherwise a display alarm is written.
				string audioType = GetAudioType(app);
				if (audioType.Length > 0)
				{
					newEvent.Append("AALARM");
					newEvent.Append(";TYPE=" + audioType);
				}
				else
				{
					newEvent.Append("DALARM");
				}
				// The alarm value is "<date>T<HHmmss>Z;" followed by ";<body>;". The field after
				// the time is therefore empty, and on import an empty second field leaves
				// ReminderRepeat unset.
				newEvent.Append(":" + string.Format("{0}T{1}Z", reminderTime.ToString("yyyyMMdd"), reminderTime.ToString("HHmmss")) + ";");
				newEvent.Append(string.Format(";{0};\n", app.Body));
			}

			newEvent.Append("END:VEVENT\n");
			newEvent.Append("END:VCALENDAR\n\n");

			return newEvent.ToString();
		}

		/// <summary>
		/// Returns the vCalendar audio type for the reminder sound, or an empty string when there
		/// is no sound or its extension is not recognised.
		/// </summary>
		private static string GetAudioType(Appointment app)
		{

			if (app.ReminderSound && app.ReminderSet)
			{
				string playsound = app.ReminderSoundFile;
				// The extension is the text after the last '.', in lowercase. With no '.',
				// LastIndexOf returns -1, so the whole file name is compared instead. For example,
				// "alarm.WAV" gives "wav", which maps to "WAVE".
				string ext = playsound.Substring(playsound.LastIndexOf(".") + 1).ToLower();
				if (ext == "wav")
				{
					return "WAVE";
				}
				else if (ext == "pcm")
				{
					return "PCM";
				}
				else if (ext == "aiff" || ext == "aif" || ext == "aifc")
				{
					return "AIFF";
				}
				else
				{
					// no audio extension match found, so we will not play sound
					return "";
				}
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// The returned text ends with "\n", which also ends the RRULE line. NoEndDate gives "#0".
		/// Occurrences equal to -1 is treated as an end date, written as
		/// "&lt;date&gt;T&lt;HHmmss&gt;Z". Any other count gives "#&lt;count&gt;", for example
		/// "#10".
		/// </summary>
		private static string GetRuleExpiration(AppointmentRecurrence ar)
		{
			string exp = "\n";

			if (ar.NoEndDate)
			{
				// repeat forever
				exp = "#0\n";
			}
			else if (ar.Occurrences == -1)
			{
				// repeat til a certain date
				exp = string.Format("{0}T{1}Z\n", ar.PatternEndDate.ToString("yyyyMMdd"), ar.PatternEndTime.ToString("HHmmss"));
			}
			else
			{
				// repeat a certain number of times
				exp = "#" + ar.Occurrences + "\n";
			}
			return exp;
		}

		/// <summary>
		/// Turns an enum flag list into two-letter day codes. For example, "Monday, Wednesday"
		/// splits into "Monday" and " Wednesday"; the second is trimmed, and both give "MO WE".
		/// Only the later parts are trimmed, because the flag list has no leading space.
		/// </summary>
		private static string GetDayMask(string daysOfWeek)
		{

			string h = string.Empty;
			// split out
			string[] days = daysOfWeek.Split(',');

			// go through each day of week
			if (days.Length == 0)
				return h;

			h = days[0].Substring(0, 2).ToUpper();
			for (int i = 1; i < days.Length; ++i)
			{
				h += string.Format(" {0}", days[i].Trim().Substring(0, 2).ToUpper());
			}

			return h;
		}

		/// <summary>
		/// Each VEVENT block is parsed on its own. The try around each block means an event that
		/// throws is left out while the others are still returned.
		/// </summary>
		private static List<Appointment> VCalendarToAppointments(string v)
		{
			List<Appointment> appointments = new List<Appointment>();

			Regex r = new Regex("BEGIN:VEVENT(.+?)END:VEVENT", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			for (Match m = r.Match(v); m.Success; m = m.NextMatch())
			{
				try
				{
					Appointment newAppointment = new Appointment();
					// Set to true later only when DTEND produces a 24-hour span.
					newAppointment.AllDayEvent = false;
					string rrule = "";

					string text = m.Groups[1].Captures[0].ToString();
					// remove carriage returns
					text = Regex.Replace(text, @"\r", "");
					String[] appstuff = text.Split('\n');

					foreach (string a in appstuff)
					{
						if (a.Length <= 1)
							continue;

						string aline = a.ToLower();
						if (aline.StartsWith("categories:"))
						{
							newAppointment.Categories = a.Substring("categories:".Length);
						}
						else if (aline.StartsWith("status:"))
						{
							// The value is cut from the lowercase line, so "Busy" and "BUSY" both
							// match. An unknown status leaves the default.
							string status = aline.Substring("status:".Length);
							if (status == "tentative")
							{
								newAppointment.BusyStatus = BusyStatus.Tentative;
							}
							else if (status == "free")
							{
								newAppointment.BusyStatus = BusyStatus.Free;
							}
							else if (status == "busy")
							{
								newAppointment.BusyStatus = BusyStatus.Busy;
							}
							else if (status == "outofoffice")
							{
								newAppointment.BusyStatus = BusyStatus.OutOfOffice;
							}
						}
						else if (aline.StartsWith("dtstart:"))
						{
							string tempDate = a.Substring("dtstart:".Length);
							newAppointment.Start = VDateToDateTime(tempDate);
						}
						else if (aline.StartsWith("dtend:"))
						{
							string tempDate = a.Substring("dtend:".Length);
							newAppointment.End = VDateToDateTime(tempDate);
							// The span is measured from the Start already set, so DTSTART must
							// come before DTEND for the all-day test to work. 863990000000 ticks
							// is 86399 seconds, one second short of a day, so an event ending at
							// 23:59:59 also counts as all-day.
							if (newAppointment.End.Subtract(newAppointment.Start) == TimeSpan.FromHours(24)
								|| newAppointment.End.Subtract(newAppointment.Start) == TimeSpan.FromTicks(863990000000))
							{
								// all-day event
								newAppointment.AllDayEvent = true;
							}
						}
						else if (aline.StartsWith("summary:"))
						{
							newAppointment.Subject = a.Substring("summary:".Length);
						}
						else if (aline.StartsWith("description:"))
						{
							newAppointment.Body = a.Substring("description:".Length);
						}
						else if (aline.StartsWith("description;encoding=quoted-printable:"))
						{
							string tempBody = a.Substring("description;encoding=quoted-printable:".Length);
							// Reverses the line-break encoding written by AppointmentToVCalendar,
							// matching it in any case.
							if (Regex.Match(tempBody, @"=0D=0A=", RegexOptions.IgnoreCase).Success)
							{
								tempBody = Regex.Replace(tempBody, @"=0D=0A=", "\r\n", RegexOptions.IgnoreCase);
							}
							newAppointment.Body = tempBody;
						}
						else if (aline.StartsWith("location:"))
						{
							newAppointment.Location = a.Substring("location:".Length);
						}
						else if (aline.StartsWith("rrule:"))
						{
							// Kept until every line has been read, because the rule uses Start,
							// for example as the default day and month of a yearly rule.
							rrule = a.Substring("rrule:".Length);
						}
						else if (aline.StartsWith("aalarm"))
						{
							// The prefix test has no colon, so "AALARM;TYPE=WAVE:..." also
							// matches. The value after the first colon is split on ';', and field
							// 0 is the alarm time.
							int index = aline.IndexOf(":");
							string datePar = a.Substring(index + 1);
							string[] reminderInfo = datePar.Split(';');
							int num = reminderInfo.Length;

							newAppointment.ReminderSet = true;
							newAppointment.ReminderSound = true;
							newAppointment.ReminderVibrate = true;
							// The reminder minutes are Start minus the alarm time, so DTSTART must
							// appear before the alarm line. An alarm at 08:45 for a 09:00 start
							// gives 15.
							TimeSpan diff = newAppointment.Start.Subtract(VDateToDateTime(reminderInfo[0]));
							newAppointment.ReminderMinutesBeforeStart = Convert.ToInt32(diff.TotalMinutes);
							// Any non-empty second field marks the reminder as repeating.
							if (num > 1 && reminderInfo[1].Length > 0)
							{
								newAppointment.ReminderRepeat = true;
							}
						}
						else if (aline.StartsWith("dalarm:"))
						{
							// Unlike the audio alarm, this needs "dalarm:" directly, so a DALARM
							// line with parameters does not match.
							int index = aline.IndexOf(":");
							string datePar = a.Substring(index + 1);
							string[] reminderInfo = datePar.Split(';');
							int num = reminderInfo.Length;

							newAppointment.ReminderSet = true;
							newAppointment.ReminderSound = false;
							newAppointment.ReminderVibrate = true;
							TimeSpan diff = newAppointment.Start.Subtract(VDateToDateTime(reminderInfo[0]));
							newAppointment.ReminderMinutesBeforeStart = Convert.ToInt32(diff.TotalMinutes);
							if (num > 1 && reminderInfo[1].Length > 0)
							{
								newAppointment.ReminderRepeat = true;
							}
						}
					}

					if (rrule != "")
					{
						// Extra copies made for the rule are appended inside
						// ApplyRRuleToAppointment, so they come before the main appointment in the
						// list.
						ApplyRRuleToAppointment(ref appointments, ref newAppointment, rrule);
					}

					/* add the non-recurring one here */
					appointments.Add(newAppointment);
				}
				catch (Exception)
				{
				}
			}

			return appointments;
		}

		/// <summary>
		/// The lowercase rule is split on spaces. The first token gives the type and interval.
		/// Modifier tokens follow until a token starting with '#' or one longer than five
		/// characters, such as an end date. The token after them sets the end. The copies
		/// additionalA to additionalD carry extra day numbers, months or week instances that one
		/// pattern cannot hold. Only copies that became recurring are appended to the list.
		/// </summary>
		private static void ApplyRRuleToAppointment(ref List<Appointment> appointments, ref Appointment a, string rule)
		{
			Appointment additionalA = new Appointment();
			Appointment additionalB = new Appointment();
			Appointment additionalC = new Appointment();
			Appointment additionalD = new Appointment();

			rule = rule.ToLower();
			string[] ruleitems = rule.Split(' ');

			// Starts as non-recurring, so a first token with an unknown letter leaves the
			// appointment without recurrence.
			a.RecurrencePattern.RecurrenceType = RecurrenceType.NoRecurrence;
			int k = 0;
			if (ruleitems[k].StartsWith("d"))
			{
				try
				{
					a.RecurrencePattern.RecurrenceType = RecurrenceType.Daily;
					a.RecurrencePattern.NoEndDate = true;
					// The interval is the number after the letter; for example, "d2" means every 2
					// days.
					a.RecurrencePattern.Interval = Convert.ToInt32(ruleitems[k].Substring(1));
					k++;
				}
				catch (Exception) { }
			}
			else if (ruleitems[k].StartsWith("w"))
			{
				try
				{
					a.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
					a.RecurrencePattern.Interval = Convert.ToInt32(ruleitems[k].Substring(1));
					k++;
				}
				catch (Exception) { }

				// For example, "w1 mo we #0" gives weekly, interval 1, Monday and Wednesday.
				// Because of the else-if chain, a token containing two day names adds only the
				// first one tested.
				for (; k < ruleitems.Length && !ruleitems[k].StartsWith("#") && ruleitems[k].Length <= 5; k++)
				{
					try
					{
						if (ruleitems[k].IndexOf("su") != -1)
						{
							a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Sunday;
						}
						else if (ruleitems[k].IndexOf("mo") != -1)
						{
							a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Monday;
						}
						else if (ruleitems[k].IndexOf("tu") != -1)
						{
							a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Tuesday;
						}
						else if (ruleitems[k].IndexOf("we") != -1)
						{
							a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Wednesday;
						}
						else if (ruleitems[k].IndexOf("th") != -1)
						{
							a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Thursday;
						}
						else if (ruleitems[k].IndexOf("fr") != -1)
						{
							a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Friday;
						}
						else if (ruleitems[k].IndexOf("sa") != -1)
						{
							a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Saturday;
						}
					}
					catch (Exception) { }
				}
			}
			else if (ruleitems[k].StartsWith("m"))
			{
				try
				{
					a.RecurrencePattern.RecurrenceType = RecurrenceType.Monthly;
					// The interval starts after the two-letter "md" or "mp", so "mp1" gives 1.
					a.RecurrencePattern.Interval = Convert.ToInt32(ruleitems[k].Substring(2));
				}
				catch (Exception) { }
				// Week instance tokens end in "+", and "1-" means the last week. The first
				// instance goes to a and the second to a copy in additionalA. The third and any
				// later ones each replace additionalB. Day tokens are added to a and to every
				// copy. For example, "mp1 1+ 3+ mo #0" gives a with instance 1 and a copy with
				// instance 3, both on Monday.
				if (ruleitems[k].StartsWith("mp"))
				{
					k++;
					int stage = 0;
					a.RecurrencePattern.RecurrenceType = RecurrenceType.MonthByNumber;
					for (; k < ruleitems.Length && !ruleitems[k].StartsWith("#")
						&& ruleitems[k].Length <= 5; k++)
					{
						if (ruleitems[k].EndsWith("+"))
						{
							try
							{
								if (stage > 1)
								{
									additionalB = a.Copy();
									// Enum.Parse is given the single digit, so the instance is the
									// WeekOfMonth member with that numeric value.
									additionalB.RecurrencePattern.Instance = (WeekOfMonth)Enum.Parse(typeof(WeekOfMonth), ruleitems[k].Substring(0, 1), true);
								}
								else if (stage > 0)
								{
									additionalA = a.Copy();
									additionalA.RecurrencePattern.Instance = (WeekOfMonth)Enum.Parse(typeof(WeekOfMonth), ruleitems[k].Substring(0, 1), true);
								}
								else
								{
									a.RecurrencePattern.Instance = (WeekOfMonth)Enum.Parse(typeof(WeekOfMonth), ruleitems[k].Substring(0, 1), true);
								}
								stage++;
							}
							catch (Exception) { }
						}
						else if (ruleitems[k].EndsWith("-"))
						{
							// Only "1-" is handled; other counts from the end are skipped.
							if (Convert.ToInt32(ruleitems[k].Substring(0, 1)) == 1)
							{
								try
								{
									if (stage > 1)
									{
										additionalB = a.Copy();
										additionalB.RecurrencePattern.Instance = WeekOfMonth.Last;
									}
									else if (stage > 0)
									{
										additionalA = a.Copy();
										additionalA.RecurrencePattern.Instance = WeekOfMonth.Last;
									}
									else
									{
										a.RecurrencePattern.Instance = WeekOfMonth.Last;
									}

									stage++;
								}
								catch (Exception) { }
							}
						}
						else
						{
							try
							{
								if (ruleitems[k].IndexOf("su") != -1)
								{
									a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Sunday;
									if (additionalA != null)
										additionalA.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Sunday;
									if (additionalB != null)
										additionalB.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Sunday;
								}

								if (ruleitems[k].IndexOf("mo") != -1)
								{
									a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Monday;
									if (additionalA != null)
										additionalA.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Monday;
									if (additionalB != null)
										additionalB.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Monday;
								}

								if (ruleitems[k].IndexOf("tu") != -1)
								{
									a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Tuesday;
									if (additionalA != null)
										additionalA.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Tuesday;
									if (additionalB != null)
										additionalB.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Tuesday;
								}

								if (ruleitems[k].IndexOf("we") != -1)
								{
									a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Wednesday;
									if (additionalA != null)
										additionalA.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Wednesday;
									if (additionalB != null)
										additionalB.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Wednesday;
								}

								if (ruleitems[k].IndexOf("th") != -1)
								{
									a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Thursday;
									if (additionalA != null)
										additionalA.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Thursday;
									if (additionalB != null)
										additionalB.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Thursday;
								}

								if (ruleitems[k].IndexOf("fr") != -1)
								{
									a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Friday;
									if (additionalA != null)
										additionalA.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Friday;
									if (additionalB != null)
										additionalB.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Friday;
								}

								if (ruleitems[k].IndexOf("sa") != -1)
								{
									a.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Saturday;
									if (additionalA != null)
										additionalA.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Saturday;
									if (additionalB != null)
										additionalB.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Saturday;
								}
							}
							catch (Exception) { }
						}
					}
				}
				else
				{
					// Each token is a day number, and a trailing "+" is removed. "1-" sets day 31.
					// Tokens fill a, then copies A to C, and a fifth or later token each replace
					// copy D. For example, "md1 1 15 #0" gives day 1 on a and day 15 on a copy.
					k++;
					int stage = 0;
					while (k < ruleitems.Length && !ruleitems[k].StartsWith("#")
						&& ruleitems[k].Length <= 5)
					{
						if (ruleitems[k].EndsWith("-"))
						{
							if (Convert.ToInt32(ruleitems[k].Substring(0, 1)) == 1)
							{
								if (stage == 0)
								{
									a.RecurrencePattern.DayOfMonth = 31;
								}
								else if (stage == 1)
								{
									additionalA = a.Copy();
									additionalA.RecurrencePattern.DayOfMonth = 31;
								}
								else if (stage == 2)
								{
									additionalB = a.Copy();
									additionalB.RecurrencePattern.DayOfMonth = 31;
								}
								else if (stage == 3)
								{
									additionalC = a.Copy();
									additionalC.RecurrencePattern.DayOfMonth = 31;
								}
								else
								{
									additionalD = a.Copy();
									additionalD.RecurrencePattern.DayOfMonth = 31;
								}
							}
						}
						else
						{
							if (ruleitems[k].EndsWith("+"))
							{
								ruleitems[k] = ruleitems[k].Remove(ruleitems[k].Length - 1, 1);
							}
							if (stage == 0)
							{
								a.RecurrencePattern.DayOfMonth = Convert.ToInt32(ruleitems[k]);
							}
							else if (stage == 1)
							{
								additionalA = a.Copy();
								additionalA.RecurrencePattern.DayOfMonth = Convert.ToInt32(ruleitems[k]);
							}
							else if (stage == 2)
							{
								additionalB = a.Copy();
								additionalB.RecurrencePattern.DayOfMonth = Convert.ToInt32(ruleitems[k]);
							}
							else if (stage == 3)
							{
								additionalC = a.Copy();
								additionalC.RecurrencePattern.DayOfMonth = Convert.ToInt32(ruleitems[k]);
							}
							else
							{
								additionalD = a.Copy();
								additionalD.RecurrencePattern.DayOfMonth = Convert.ToInt32(ruleitems[k]);
							}
						}
						k++;
						stage++;
					}
				}
			}
			else if (ruleitems[k].StartsWith("y"))
			{
				try
				{
					a.RecurrencePattern.RecurrenceType = RecurrenceType.Yearly;
				}
				catch (Exception) { }
				// Each token is a month number, parsed as the Month member with that numeric
				// value. Every pattern keeps the day of the start date. For example, "ym1 6 12 #0"
				// recurs in months 6 and 12.
				if (ruleitems[k].StartsWith("ym"))
				{
					k++;
					int stage = 0;
					// Defaults to the start's day and month, so a rule with no month tokens recurs
					// yearly on the start date.
					a.RecurrencePattern.DayOfMonth = a.Start.Day;
					a.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), a.Start.Month.ToString(), true);
					while (k < ruleitems.Length && !ruleitems[k].StartsWith("#")
						&& ruleitems[k].Length <= 5)
					{
						try
						{
							if (stage == 0)
							{
								a.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), ruleitems[k], true);
								a.RecurrencePattern.DayOfMonth = a.Start.Day;
							}
							else if (stage == 1)
							{
								additionalA = a.Copy();
								additionalA.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), ruleitems[k], true);
								additionalA.RecurrencePattern.DayOfMonth = additionalA.Start.Day;
							}
							else if (stage == 2)
							{
								additionalB = a.Copy();
								additionalB.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), ruleitems[k], true);
								additionalB.RecurrencePattern.DayOfMonth = additionalB.Start.Day;
							}
							else if (stage == 3)
							{
								additionalC = a.Copy();
								additionalC.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), ruleitems[k], true);
								additionalC.RecurrencePattern.DayOfMonth = additionalC.Start.Day;
							}
							else
							{
								additionalD = a.Copy();
								additionalD.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), ruleitems[k], true);
								additionalD.RecurrencePattern.DayOfMonth = additionalD.Start.Day;
							}
						}
						catch (Exception) { }
						k++;
						stage++;
					}
				}
				else
				{
					// Each token is a day count added to 1 January of the current year. For
					// example, "32" gives 2 February, which is stored as day 2 of month 2. Because
					// the current year is used, the same count can land on different dates in leap
					// and non-leap years.
					k++;
					int stage = 0;
					a.RecurrencePattern.DayOfMonth = a.Start.Day;
					a.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), a.Start.Month.ToString(), true);
					while (k < ruleitems.Length && !ruleitems[k].StartsWith("#") && ruleitems[k].Length <= 5)
					{
						try
						{
							if (stage == 0)
							{
								DateTime firstDay = new DateTime(DateTime.Now.Year, 1, 1);
								DateTime newDate = firstDay.AddDays(Convert.ToDouble(ruleitems[k]));

								a.RecurrencePattern.DayOfMonth = newDate.Day;
								a.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), newDate.Month.ToString(), true);
							}
							else if (stage == 1)
							{
								additionalA = a.Copy();
								DateTime firstDay = new DateTime(DateTime.Now.Year, 1, 1);
								DateTime newDate = firstDay.AddDays(Convert.ToDouble(ruleitems[k]));

								additionalA.RecurrencePattern.DayOfMonth = newDate.Day;
								additionalA.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), newDate.Month.ToString(), true);
							}
							else if (stage == 2)
							{
								additionalB = a.Copy();
								DateTime firstDay = new DateTime(DateTime.Now.Year, 1, 1);
								DateTime newDate = firstDay.AddDays(Convert.ToDouble(ruleitems[k]));

								additionalB.RecurrencePattern.DayOfMonth = newDate.Day;
								additionalB.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), newDate.Month.ToString(), true);
							}
							else if (stage == 3)
							{
								additionalC = a.Copy();
								DateTime firstDay = new DateTime(DateTime.Now.Year, 1, 1);
								DateTime newDate = firstDay.AddDays(Convert.ToDouble(ruleitems[k]));

								additionalC.RecurrencePattern.DayOfMonth = newDate.Day;
								additionalC.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), newDate.Month.ToString(), true);
							}
							else
							{
								additionalD = a.Copy();
								DateTime firstDay = new DateTime(DateTime.Now.Year, 1, 1);
								DateTime newDate = firstDay.AddDays(Convert.ToDouble(ruleitems[k]));

								additionalD.RecurrencePattern.DayOfMonth = newDate.Day;
								additionalD.RecurrencePattern.MonthOfYear = (Month)Enum.Parse(typeof(Month), newDate.Month.ToString(), true);
							}
						}
						catch (Exception) { }
						k++;
						stage++;
					}
				}
			}

			// With no token left, the pattern has no end date. Copies are appended only here, and
			// only if IsRecurring. A fresh placeholder is not recurring, so only copies made from
			// the rule are added.
			if (k >= ruleitems.Length || String.IsNullOrEmpty(ruleitems[k]))
			{
				try
				{
					a.RecurrencePattern.NoEndDate = true;
					if (additionalA.IsRecurring)
					{
						additionalA.RecurrencePattern.NoEndDate = true;
						appointments.Add(additionalA);
					}
					if (additionalB.IsRecurring)
					{
						additionalB.RecurrencePattern.NoEndDate = true;
						appointments.Add(additionalB);
					}
					if (additionalC.IsRecurring)
					{
						additionalC.RecurrencePattern.NoEndDate = true;
						appointments.Add(additionalC);
					}
					if (additionalD.IsRecurring)
					{
						additionalD.RecurrencePattern.NoEndDate = true;
						appointments.Add(additionalD);
					}
				}
				catch (Exception) { }
			}
			else if (ruleitems[k].StartsWith("#"))
			{
				try
				{
					// "#0" means no end date. "#n" sets n occurrences on the main appointment and
					// on each recurring copy.
					if (Convert.ToInt32(ruleitems[k].Substring(1)) == 0)
					{
						a.RecurrencePattern.NoEndDate = true;
						if (additionalA.IsRecurring)
						{
							additionalA.RecurrencePattern.NoEndDate = true;
							appointments.Add(additionalA);
						}
						if (additionalB.IsRecurring)
						{
							additionalB.RecurrencePattern.NoEndDate = true;
							appointments.Add(additionalB);
						}
						if (additionalC.IsRecurring)
						{
							additionalC.RecurrencePattern.NoEndDate = true;
							appointments.Add(additionalC);
						}
						if (additionalD.IsRecurring)
						{
							additionalD.RecurrencePattern.NoEndDate = true;
							appointments.Add(additionalD);
						}
					}
					else
					{
						a.RecurrencePattern.Occurrences = Convert.ToInt32(ruleitems[k].Substring(1));
						if (additionalA.IsRecurring)
						{
							additionalA.RecurrencePattern.Occurrences = Convert.ToInt32(ruleitems[k].Substring(1));
							appointments.Add(additionalA);
						}
						if (additionalB.IsRecurring)
						{
							additionalB.RecurrencePattern.Occurrences = Convert.ToInt32(ruleitems[k].Substring(1));
							appointments.Add(additionalB);
						}
						if (additionalC.IsRecurring)
						{
							additionalC.RecurrencePattern.Occurrences = Convert.ToInt32(ruleitems[k].Substring(1));
							appointments.Add(additionalC);
						}
						if (additionalD.IsRecurring)
						{
							additionalD.RecurrencePattern.Occurrences = Convert.ToInt32(ruleitems[k].Substring(1));
							appointments.Add(additionalD);
						}
					}
				}
				catch (Exception) { }
			}
			else
			{
				try
				{
					// The same end date is applied to every pattern. VDateToDateTime does not
					// throw, so an unreadable token still sets an end date.
					DateTime tempDate = VDateToDateTime(ruleitems[k]);

					a.RecurrencePattern.PatternEndDate = tempDate;
					if (additionalA.IsRecurring)
					{
						additionalA.RecurrencePattern.PatternEndDate = tempDate;
						appointments.Add(additionalA);
					}
					if (additionalB.IsRecurring)
					{
						additionalB.RecurrencePattern.PatternEndDate = tempDate;
						appointments.Add(additionalB);
					}
					if (additionalC.IsRecurring)
					{
						additionalC.RecurrencePattern.PatternEndDate = tempDate;
						appointments.Add(additionalC);
					}
					if (additionalD.IsRecurring)
					{
						additionalD.RecurrencePattern.PatternEndDate = tempDate;
						appointments.Add(additionalD);
					}
				}
				catch (Exception) { }
			}
		}

		private static DateTime VDateToDateTime(string vEventDate)
		{
			// Input with no time part is read as a date at midnight. Any other input that the
			// regex or ParseExact cannot handle ends up as DateTime.Today rather than throwing,
			// so callers never see a parse failure.
			DateTimeFormatInfo dtfi = CultureInfo.CurrentUICulture.DateTimeFormat;
			// Turns "T" and "Z" into spaces, so "yyyyMMddTHHmmssZ" becomes "yyyyMMdd HHmmss "
			// before matching.
			vEventDate = Regex.Replace(vEventDate, @"[A-Za-z]", " ");

			try
			{
				string sDate = string.Empty;
				Regex r = null;
				Match m = null;

				// find proper string formatting for datetime
				r = new Regex(@"(\d{8}).(\d{2}).*(\d{2}).*(\d{2})", RegexOptions.IgnoreCase);
				m = r.Match(vEventDate);
				String vDateA = string.Format("{0}{1}{2}{3}", m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value);

				sDate = "yyyyMMddHHmmss";

				return DateTime.ParseExact(vDateA, sDate, dtfi);

			}
			catch (FormatException)
			{
				try
				{
					// Reads the first eight characters as the date, so "yyyyMMdd" alone becomes
					// midnight of that day.
					return DateTime.ParseExact(vEventDate.Substring(0, 8), "yyyyMMdd", dtfi);
				}
				catch (Exception)
				{
					return DateTime.Today;
				}
			}
			catch (Exception)
			{
				return DateTime.Today;
			}
		}
	}
}
