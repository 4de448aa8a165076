/*
 * Holds two lookup tables keyed by Std3xCommandsId, both filled once in the constructor and never
 * changed afterwards. One table maps each command to the prefix text it is sent with. The other
 * maps a subset of those commands to a device variable name. GetProperFilter reads a variable name
 * out of a message and finds its entry in the second table. GetCommandPrefix turns an id into its
 * prefix using the first table. Two fixed lists answer whether a command belongs to the short-form
 * group or the quoted group.
 */
using System;
using System.Collections.Generic;

namespace PribeRix.TrackingDevices.Velmefen.Configuration
{
	/**
	<summary> Class defining all possible commands with corresponding prefixes and device variable names.</summary>
	 */
	class Std3xCommands
	{

		#region Fields
		/// Nazwy poszczególnych poleceń.
		private readonly Dictionary<Std3xCommandsId, string> _commandPrefixes = new Dictionary<Std3xCommandsId, string>();
		/// Filtry dla danych poleceń.
		private readonly Dictionary<Std3xCommandsId, string> _commandFilters = new Dictionary<Std3xCommandsId, string>();
		/// <summary>
		/// Members of the short-form group tested by IsShortNeeded: the ten output on/off switches.
		/// Their prefixes ("01ON" to "05OFF") carry no trailing colon, which among all prefixes is
		/// true only of these and "DOTAREQ".
		/// </summary>
		private readonly List<Std3xCommandsId> _shortConfigNeeded = new List<Std3xCommandsId> { Std3xCommandsId.OutputsOnStart, Std3xCommandsId.Output2On,
			Std3xCommandsId.Output3On, Std3xCommandsId.Output4On, Std3xCommandsId.Output5On, Std3xCommandsId.OutputOffStart, Std3xCommandsId.Output2Off,
			Std3xCommandsId.Output3Off, Std3xCommandsId.Output4Off, Std3xCommandsId.Output5Off };

		/// <summary>
		/// Ids tested by IsQuotationNeeded, all e-mail recipient, subject, body or style settings.
		/// Membership is exact, so an e-mail id not listed here, such as Input3EmailTo, reports
		/// false.
		/// </summary>
		private readonly List<Std3xCommandsId> _commandsQuotationNeeded = new List<Std3xCommandsId> { Std3xCommandsId.Input1EmailTo,
			Std3xCommandsId.Input1EmailSubject, Std3xCommandsId.EmailBody, Std3xCommandsId.Input2EmailTo, Std3xCommandsId.Input2EmailSubject,
			Std3xCommandsId.StartUpEmailTo, Std3xCommandsId.StartUpEmailSubject, Std3xCommandsId.CallEmailTo, Std3xCommandsId.CallEmailSubject,
			Std3xCommandsId.MotionEmailTo, Std3xCommandsId.MotionEmailSubject, Std3xCommandsId.StationaryEmailTo, Std3xCommandsId.StationaryEmailSubject,
			Std3xCommandsId.EmailSubject, Std3xCommandsId.EmailPriority, Std3xCommandsId.EmailHTMLStyle, Std3xCommandsId.EmailCharacterSet };
		#endregion //Fields



		#region Constructors
		public Std3xCommands()
		{
			// Both tables are filled here, and only here. Their order does not matter because the
			// tables are independent. Each uses Dictionary.Add, which throws ArgumentException on
			// a repeated key, so an id may appear only once per table and the fill methods cannot
			// run twice on the same instance.
			AssociateCommands();
			AssociateVariableNames();
		}
		#endregion //Constructors



		#region Methods
		/// <summary>
		/// Linear search of the fixed quotation list; any id not in it gives false, including ids
		/// that have no prefix at all.
		/// </summary>
		public bool IsQuotationNeeded(Std3xCommandsId command)
		{
			return _commandsQuotationNeeded.Contains(command);
		}

		/// <summary>
		/// Same membership test against the short-form list: Output3On and Output3Off give true,
		/// OutputRelay3Time gives false.
		/// </summary>
		public bool IsShortNeeded(Std3xCommandsId command)
		{
			return _shortConfigNeeded.Contains(command);
		}

		/// <summary> Method searching the message for a known device variable name. </summary>
		public KeyValuePair<Std3xCommandsId, string> GetProperFilter(string message)
		{
			// Every filter string added is distinct and compared with exact, case-sensitive
			// equality, so at most one entry can match. The Dictionary's enumeration order
			// therefore never changes the result, and "APN" does not match "APN_USERNAME".
			foreach (var filterToCompareTo in _commandFilters)
			{
				// The name is the text between the first character and the first '<'; the first
				// character is skipped whatever it is. This extraction yields the same value on
				// every pass of the loop.
				int closingCharPos = message.IndexOf('<');
				// Example: "@APN<internet>" has '<' at index 4, so Substring(1, 3) yields "APN"
				// and the APN entry is returned. With no '<' the index is -1, and with '<' first
				// it is 0; both give a negative length, so Substring throws
				// ArgumentOutOfRangeException. With '<' at index 1 the name is empty and nothing
				// matches.
				var SecondCommandNameChar = message.Substring(1, closingCharPos - 1);

				if (filterToCompareTo.Value == SecondCommandNameChar)
					return filterToCompareTo;
			}
			// With no match the default pair is returned: Key is the enum's zero value and Value
			// is null. Callers should test Value rather than Key, since no real entry has a null
			// value.
			return new KeyValuePair<Std3xCommandsId, string>();
		}
		#endregion //Methods



		#region Private
		/**
		<summary> Method filling the dictionary with names of device configuration variables, associating them with
		command identifiers.</summary>*/
		private void AssociateVariableNames()
		{
			// GetProperFilter compares messages against these strings exactly, so their spelling
			// must stay as written, such as "SMTP_STYLE_PRIOROTY" and "MS_SENSIVITY_LEVEL". Every
			// id named here also gets a prefix in AssociateCommands, so any id found by
			// GetProperFilter can be passed to GetCommandPrefix.
			_commandFilters.Add(Std3xCommandsId.Password, "PASSWORD_SMS");
			_commandFilters.Add(Std3xCommandsId.SendStartupSms, "SEND_START_SMS");
			_commandFilters.Add(Std3xCommandsId.ChangeStateOfEmailFeature, "SMTP_MAIL_ENABLED");

			_commandFilters.Add(Std3xCommandsId.Input1Debounce, "INPUT_DEBOUNCE_1");
			_commandFilters.Add(Std3xCommandsId.Input2Debounce, "INPUT_DEBOUNCE_2");
			_commandFilters.Add(Std3xCommandsId.Input3Debounce, "INPUT_DEBOUNCE_3");
			_commandFilters.Add(Std3xCommandsId.Input4Debounce, "INPUT_DEBOUNCE_4");
			_commandFilters.Add(Std3xCommandsId.Input5Debounce, "INPUT_DEBOUNCE_5");

			_commandFilters.Add(Std3xCommandsId.Input1Inversion, "INPUT_INVERT_1");
			_commandFilters.Add(Std3xCommandsId.Input2Inversion, "INPUT_INVERT_2");
			_commandFilters.Add(Std3xCommandsId.Input3Inversion, "INPUT_INVERT_3");
			_commandFilters.Add(Std3xCommandsId.Input4Inversion, "INPUT_INVERT_4");
			_commandFilters.Add(Std3xCommandsId.Input5Inversion, "INPUT_INVERT_5");
			
			_commandFilters.Add(Std3xCommandsId.OutputRelay1Time, "RELAY_ON_TIME_1");
			_commandFilters.Add(Std3xCommandsId.OutputRelay2Time, "RELAY_ON_TIME_2");
			_commandFilters.Add(Std3xCommandsId.OutputRelay3Time, "RELAY_ON_TIME_3");
			_commandFilters.Add(Std3xCommandsId.OutputRelay4Time, "RELAY_ON_TIME_4");
			_commandFilters.Add(Std3xCommandsId.OutputRelay5Time, "RELAY_ON_TIME_5");

			_commandFilters.Add(Std3xCommandsId.OutputRelay1Delay, "RELAY_RESP_DELAY_1");
			_commandFilters.Add(Std3xCommandsId.OutputRelay2Delay, "RELAY_RESP_DELAY_2");
			_commandFilters.Add(Std3xCommandsId.OutputRelay3Delay, "RELAY_RESP_DELAY_3");
			_commandFilters.Add(Std3xCommandsId.OutputRelay4Delay, "RELAY_RESP_DELAY_4");
			_commandFilters.Add(Std3xCommandsId.OutputRelay5Delay, "RELAY_RESP_DELAY_5");

			_commandFilters.Add(Std3xCommandsId.MessageTextForInput1, "EVENT_TEXT_1");
			_commandFilters.Add(Std3xCommandsId.MessageTextForInput2, "EVENT_TEXT_2");
			_commandFilters.Add(Std3xCommandsId.MessageTextForInput3, "EVENT_TEXT_3");
			_commandFilters.Add(Std3xCommandsId.MessageTextForInput4, "EVENT_TEXT_4");
			_commandFilters.Add(Std3xCommandsId.MessageTextForInput5, "EVENT_TEXT_5");

			_commandFilters.Add(Std3xCommandsId.MessageTextForPowerUp, "STARTUP_TEXT");

			_commandFilters.Add(Std3xCommandsId.MessageTextForMotionEvent, "EVENT_TEXT_MOTION");
			_commandFilters.Add(Std3xCommandsId.MessageTextForStationaryEvent, "EVENT_TEXT_STATIONARY");
			
			// SMTPServer and SMTPPort are paired with "IP_ADDRESS" and "IP_PORT", without the
			// SMTP_ start the other SMTP settings use.
			_commandFilters.Add(Std3xCommandsId.SMTPServer, "IP_ADDRESS");
			_commandFilters.Add(Std3xCommandsId.SMTPPort, "IP_PORT");
			_commandFilters.Add(Std3xCommandsId.SMTPUser, "SMTP_AUTH_USER");
			_commandFilters.Add(Std3xCommandsId.SMTPPassword, "SMTP_AUTH_PASSWORD");
			_commandFilters.Add(Std3xCommandsId.APN, "APN");
			_commandFilters.Add(Std3xCommandsId.APNUser, "APN_USERNAME");
			_commandFilters.Add(Std3xCommandsId.APNPassword, "APN_PASSWORD");
			_commandFilters.Add(Std3xCommandsId.EmailFrom, "SMTP_FROM");
			_commandFilters.Add(Std3xCommandsId.EmailTo, "SMTP_RCPT_TO");
			_commandFilters.Add(Std3xCommandsId.EmailSubject, "SMTP_FROM_SUBJECT");
			_commandFilters.Add(Std3xCommandsId.EmailBody, "SMTP_BODY_CONTENT");
			_commandFilters.Add(Std3xCommandsId.EmailPriority, "SMTP_STYLE_PRIOROTY");
			_commandFilters.Add(Std3xCommandsId.EmailHTMLStyle, "SMTP_STYLE_HTML");
			_commandFilters.Add(Std3xCommandsId.EmailCharacterSet, "SMTP_CHARSET");

			_commandFilters.Add(Std3xCommandsId.Input1EmailTo, "SMTP_RCPT_TO_INPUT_1");
			_commandFilters.Add(Std3xCommandsId.Input2EmailTo, "SMTP_RCPT_TO_INPUT_2");
			_commandFilters.Add(Std3xCommandsId.Input3EmailTo, "SMTP_RCPT_TO_INPUT_3");
			_commandFilters.Add(Std3xCommandsId.Input4EmailTo, "SMTP_RCPT_TO_INPUT_4");
			_commandFilters.Add(Std3xCommandsId.Input5EmailTo, "SMTP_RCPT_TO_INPUT_5");

			_commandFilters.Add(Std3xCommandsId.Input1EmailSubject, "SMTP_SUBJECT_INPUT_1");
			_commandFilters.Add(Std3xCommandsId.Input2EmailSubject, "SMTP_SUBJECT_INPUT_2");
			_commandFilters.Add(Std3xCommandsId.Input3EmailSubject, "SMTP_SUBJECT_INPUT_3");
			_commandFilters.Add(Std3xCommandsId.Input4EmailSubject, "SMTP_SUBJECT_INPUT_4");
			_commandFilters.Add(Std3xCommandsId.Input5EmailSubject, "SMTP_SUBJECT_INPUT_5");

			_commandFilters.Add(Std3xCommandsId.StartUpEmailTo, "SMTP_RCPT_TO_STARTUP");
			_commandFilters.Add(Std3xCommandsId.StartUpEmailSubject, "SMTP_SUBJECT_STARTUP");

			_commandFilters.Add(Std3xCommandsId.CallEmailTo, "SMTP_RCPT_TO_CALL");
			_commandFilters.Add(Std3xCommandsId.CallEmailSubject, "SMTP_SUBJECT_CALL");

			_commandFilters.Add(Std3xCommandsId.MotionEmailTo, "SMTP_RCPT_TO_MOTION");
			_commandFilters.Add(Std3xCommandsId.MotionEmailSubject, "SMTP_SUBJECT_MOTION");

			_commandFilters.Add(Std3xCommandsId.StationaryEmailTo, "SMTP_RCPT_TO_STATIONARY");
			_commandFilters.Add(Std3xCommandsId.StationaryEmailSubject, "SMTP_SUBJECT_STATIONARY");

			_commandFilters.Add(Std3xCommandsId.MotionSensitivityLevel, "MS_SENSIVITY_LEVEL");
			_commandFilters.Add(Std3xCommandsId.StationaryTime, "MS_STATIONARY_DETECT_TIME");
			// ClipGeneral is paired with "PHONE_NO_MASTER"; Clip2 to Clip5 follow the numbered
			// pattern, and there is no "PHONE_NO_1".
			_commandFilters.Add(Std3xCommandsId.ClipGeneral, "PHONE_NO_MASTER");

			_commandFilters.Add(Std3xCommandsId.Clip2, "PHONE_NO_2");
			_commandFilters.Add(Std3xCommandsId.Clip3, "PHONE_NO_3");
			_commandFilters.Add(Std3xCommandsId.Clip4, "PHONE_NO_4");
			_commandFilters.Add(Std3xCommandsId.Clip5, "PHONE_NO_5");

			_commandFilters.Add(Std3xCommandsId.AnalogInputLow1, "ADC_LO_1");
			_commandFilters.Add(Std3xCommandsId.AnalogInputLow2, "ADC_LO_2");
			_commandFilters.Add(Std3xCommandsId.AnalogInputHigh1, "ADC_HI_1");
			_commandFilters.Add(Std3xCommandsId.AnalogInputHigh2, "ADC_HI_2");
		}

		/** <summary> Method filling the dictionary with command prefixes, associating them with
		command identifiers.</summary> */
		private void AssociateCommands()
		{
			// Most prefixes end in ':' and GetCommandPrefix returns them exactly as stored. The
			// Add order here differs from AssociateVariableNames (inversion before debounce, delay
			// before time) but has no effect, since both tables are keyed lookups.
			_commandPrefixes.Add(Std3xCommandsId.Password, "PN:");
			_commandPrefixes.Add(Std3xCommandsId.SendStartupSms, "S:");
			_commandPrefixes.Add(Std3xCommandsId.ChangeStateOfEmailFeature, "EMAIL:");

			_commandPrefixes.Add(Std3xCommandsId.Input1Inversion, "V1:");
			_commandPrefixes.Add(Std3xCommandsId.Input2Inversion, "V2:");
			_commandPrefixes.Add(Std3xCommandsId.Input3Inversion, "V3:");
			_commandPrefixes.Add(Std3xCommandsId.Input4Inversion, "V4:");
			_commandPrefixes.Add(Std3xCommandsId.Input5Inversion, "V5:");

			_commandPrefixes.Add(Std3xCommandsId.Input1Debounce, "I1:");
			_commandPrefixes.Add(Std3xCommandsId.Input2Debounce, "I2:");
			_commandPrefixes.Add(Std3xCommandsId.Input3Debounce, "I3:");
			_commandPrefixes.Add(Std3xCommandsId.Input4Debounce, "I4:");
			_commandPrefixes.Add(Std3xCommandsId.Input5Debounce, "I5:");

			// Relay delays use "A1:" to "A5:" while analog thresholds use "A1L:", "A1H:" and so
			// on. The full strings differ, so the keyed lookups never confuse them.
			_commandPrefixes.Add(Std3xCommandsId.OutputRelay1Delay, "A1:");
			_commandPrefixes.Add(Std3xCommandsId.OutputRelay2Delay, "A2:");
			_commandPrefixes.Add(Std3xCommandsId.OutputRelay3Delay, "A3:");
			_commandPrefixes.Add(Std3xCommandsId.OutputRelay4Delay, "A4:");
			_commandPrefixes.Add(Std3xCommandsId.OutputRelay5Delay, "A5:");

			_commandPrefixes.Add(Std3xCommandsId.OutputRelay1Time, "O1:");
			_commandPrefixes.Add(Std3xCommandsId.OutputRelay2Time, "O2:");
			_commandPrefixes.Add(Std3xCommandsId.OutputRelay3Time, "O3:");
			_commandPrefixes.Add(Std3xCommandsId.OutputRelay4Time, "O4:");
			_commandPrefixes.Add(Std3xCommandsId.OutputRelay5Time, "O5:");

			_commandPrefixes.Add(Std3xCommandsId.MessageTextForInput1, "E1:");
			_commandPrefixes.Add(Std3xCommandsId.MessageTextForInput2, "E2:");
			_commandPrefixes.Add(Std3xCommandsId.MessageTextForInput3, "E3:");
			_commandPrefixes.Add(Std3xCommandsId.MessageTextForInput4, "E4:");
			_commandPrefixes.Add(Std3xCommandsId.MessageTextForInput5, "E5:");

			_commandPrefixes.Add(Std3xCommandsId.MessageTextForPowerUp, "PT:");

			_commandPrefixes.Add(Std3xCommandsId.MessageTextForMotionEvent, "MTEXT:");
			_commandPrefixes.Add(Std3xCommandsId.MessageTextForStationaryEvent, "STEXT:");

			_commandPrefixes.Add(Std3xCommandsId.SMTPServer, "SMTPIP:");
			_commandPrefixes.Add(Std3xCommandsId.SMTPPort, "SMTPPORT:");
			_commandPrefixes.Add(Std3xCommandsId.SMTPUser, "SMTPUSR:");
			_commandPrefixes.Add(Std3xCommandsId.SMTPPassword, "SMTPPWD:");
			_commandPrefixes.Add(Std3xCommandsId.APN, "APN:");
			_commandPrefixes.Add(Std3xCommandsId.APNUser, "APNUSR:");
			_commandPrefixes.Add(Std3xCommandsId.APNPassword, "APNPWD:");
			_commandPrefixes.Add(Std3xCommandsId.EmailFrom, "FROM:");
			_commandPrefixes.Add(Std3xCommandsId.EmailTo, "TO:");
			_commandPrefixes.Add(Std3xCommandsId.EmailSubject, "FROMSUB:");
			_commandPrefixes.Add(Std3xCommandsId.EmailBody, "BODY:");
			_commandPrefixes.Add(Std3xCommandsId.EmailPriority, "PRIO:");
			_commandPrefixes.Add(Std3xCommandsId.EmailHTMLStyle, "HTML:");
			_commandPrefixes.Add(Std3xCommandsId.EmailCharacterSet, "CHARSET:");

			_commandPrefixes.Add(Std3xCommandsId.Input1EmailTo, "TO1:");
			_commandPrefixes.Add(Std3xCommandsId.Input1EmailSubject, "SUB1:");
			_commandPrefixes.Add(Std3xCommandsId.Input2EmailTo, "TO2:");
			_commandPrefixes.Add(Std3xCommandsId.Input2EmailSubject, "SUB2:");
			_commandPrefixes.Add(Std3xCommandsId.Input3EmailTo, "TO3:");
			_commandPrefixes.Add(Std3xCommandsId.Input3EmailSubject, "SUB3:");
			_commandPrefixes.Add(Std3xCommandsId.Input4EmailTo, "TO4:");
			_commandPrefixes.Add(Std3xCommandsId.Input4EmailSubject, "SUB4:");
			_commandPrefixes.Add(Std3xCommandsId.Input5EmailTo, "TO5:");
			_commandPrefixes.Add(Std3xCommandsId.Input5EmailSubject, "SUB5:");

			_commandPrefixes.Add(Std3xCommandsId.StartUpEmailTo, "TO6:");
			_commandPrefixes.Add(Std3xCommandsId.StartUpEmailSubject, "SUB6:");

			_commandPrefixes.Add(Std3xCommandsId.CallEmailTo, "TO7:");
			_commandPrefixes.Add(Std3xCommandsId.CallEmailSubject, "SUB7:");

			_commandPrefixes.Add(Std3xCommandsId.MotionEmailTo, "TO8:");
			_commandPrefixes.Add(Std3xCommandsId.MotionEmailSubject, "SUB8:");

			_commandPrefixes.Add(Std3xCommandsId.StationaryEmailTo, "TO9:");
			_commandPrefixes.Add(Std3xCommandsId.StationaryEmailSubject, "SUB9:");

			// These output switch ids have no variable name in the other table, so GetProperFilter
			// never returns them. They are exactly the members of the short-form list.
			_commandPrefixes.Add(Std3xCommandsId.OutputsOnStart, "01ON");
			_commandPrefixes.Add(Std3xCommandsId.Output2On, "02ON");
			_commandPrefixes.Add(Std3xCommandsId.Output3On, "03ON");
			_commandPrefixes.Add(Std3xCommandsId.Output4On, "04ON");
			_commandPrefixes.Add(Std3xCommandsId.Output5On, "05ON");
			_commandPrefixes.Add(Std3xCommandsId.OutputOffStart, "01OFF");
			_commandPrefixes.Add(Std3xCommandsId.Output2Off, "02OFF");
			_commandPrefixes.Add(Std3xCommandsId.Output3Off, "03OFF");
			_commandPrefixes.Add(Std3xCommandsId.Output4Off, "04OFF");
			_commandPrefixes.Add(Std3xCommandsId.Output5Off, "05OFF");
			
			_commandPrefixes.Add(Std3xCommandsId.MotionSensitivityLevel, "MOTION:");
			_commandPrefixes.Add(Std3xCommandsId.StationaryTime, "STATIONARY:");

			// The Dota ids, and ClipAdd and ClipRemove below, also have a prefix but no variable
			// name. GetCommandPrefix can return their prefixes, but GetProperFilter never returns
			// them.
			_commandPrefixes.Add(Std3xCommandsId.DotaReq, "DOTAREQ");
			_commandPrefixes.Add(Std3xCommandsId.DotaUser, "DOTAUSR:");
			_commandPrefixes.Add(Std3xCommandsId.DotaPassword, "DOTAPWD:");
			_commandPrefixes.Add(Std3xCommandsId.DotaServer, "DOTASERVER:");
			_commandPrefixes.Add(Std3xCommandsId.DotaFileName, "DOTAFILE:");
			_commandPrefixes.Add(Std3xCommandsId.DotaAPN, "DOTAAPN:");
			_commandPrefixes.Add(Std3xCommandsId.DotaAPNUser, "DOTAAPNUSER:");
			_commandPrefixes.Add(Std3xCommandsId.DotaAPNPassword, "DOTAAPNPWD:");

			// ClipGeneral uses "M1:" while the numbered clips use "C2:" to "C5:".
			_commandPrefixes.Add(Std3xCommandsId.ClipGeneral, "M1:");
			_commandPrefixes.Add(Std3xCommandsId.Clip2, "C2:");
			_commandPrefixes.Add(Std3xCommandsId.Clip3, "C3:");
			_commandPrefixes.Add(Std3xCommandsId.Clip4, "C4:");
			_commandPrefixes.Add(Std3xCommandsId.Clip5, "C5:");
			_commandPrefixes.Add(Std3xCommandsId.ClipAdd, "CL:");
			_commandPrefixes.Add(Std3xCommandsId.ClipRemove, "CD:");

			_commandPrefixes.Add(Std3xCommandsId.AnalogInputLow1, "A1L:");
			_commandPrefixes.Add(Std3xCommandsId.AnalogInputLow2, "A2L:");
			_commandPrefixes.Add(Std3xCommandsId.AnalogInputHigh1, "A1H:");
			_commandPrefixes.Add(Std3xCommandsId.AnalogInputHigh2, "A2H:");
		}

		/** <summary> Method returning command prefix according to the passed command identifier. Can throw
		exception if appropriate command is not present in the dictionary </summary> */
		public string GetCommandPrefix(Std3xCommandsId cmdId)
		{
			// The catch only rethrows with throw;, which keeps the original stack trace. An id
			// never added above reaches the caller as KeyNotFoundException, while for example
			// Input3Debounce returns "I3:".
			try
			{
				return _commandPrefixes[cmdId];
			}
			catch (KeyNotFoundException)
			{
				throw;
			}
		}
		#endregion //Methods

	}
}
