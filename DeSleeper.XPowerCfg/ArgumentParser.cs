/*
 * Turns command-line switches into the flags and AC/DC timeout limits that Program acts on. The
 * constructor runs parse, which walks the arguments in pairs so that each switch sees the token
 * after it as its value. The three PowerTimeout objects are filled with defaults first and then
 * changed in place by timeout switches. ShouldCreate starts as null and is set by whichever
 * switches appear. After the walk, parse derives extra flags from the ones the switches set.
 */
using System;
using System.Linq;
using DeSleeper.XPowerCfg.Properties;

namespace DeSleeper.XPowerCfg
{
    internal class ArgumentParser
    {
        public bool ShouldList { get; private set; }

		public bool ShouldQuery { get; private set; }

		/// <summary>
		/// Three states: null when no switch has decided, false after help, list or query, true
		/// after a valid timeout value; Program applies settings when it is null or true.
		/// </summary>
		public bool? ShouldCreate { get; private set; }

		public bool EnableWakeOnLan { get; private set; }

		public bool ShouldQueryWakeOnLan { get; private set; }

		public string QueryScheme { get; private set; }

		public PowerTimeout MaximumHardDriveTimeout { get; private set; }

		public PowerTimeout MaximumIdleTimeout { get; private set; }

		public PowerTimeout MaximumVideoTimeout { get; private set; }

        public string[] Args { get; private set; }

        public ArgumentParser(string[] args)
        {
            Args = args;
            parse();
        }

        private void parse()
        {
            // Defaults, used for both AC and DC unless a switch overrides them: standby 15 min,
            // monitor 5 min, disk 10 min.
            MaximumIdleTimeout = new PowerTimeout(_defaultIdle);
            MaximumVideoTimeout = new PowerTimeout(_defaultVideo);
            MaximumHardDriveTimeout = new PowerTimeout(_defaultHardDrive);
            
            // Each token is handled as the value of the token before it, so "/disk-timeout-ac 600"
            // acts on the second pass as processArgument("/disk-timeout-ac", "600"); the first
            // pass, with an empty lastArg, does nothing.
            var lastArg = string.Empty;
			foreach (var arg in Args)
			{
				processArgument(lastArg, arg);
				lastArg = arg;
			}
			// Lets a switch in last position take effect with an empty value; a timeout switch
			// there fails to parse and prints its error.
			processArgument(lastArg, string.Empty);
			// Asking to enable Wake-on-LAN also reports its state afterwards; together with a
			// query, nothing is changed and the state is only reported.
			if (EnableWakeOnLan)
			{
				ShouldQueryWakeOnLan = true;
				if (ShouldQuery)
				{
					EnableWakeOnLan = false;
				}
			}

			// Any run that may create settings also queries, so with no arguments at all the
			// defaults are applied and the current scheme is printed.
			if (ShouldCreate ?? true)
			{
				ShouldQuery = true;
			}
        }

        private static readonly TimeSpan _defaultIdle = new TimeSpan(0, 15, 0);
        private static readonly TimeSpan _defaultVideo = new TimeSpan(0, 5, 0);
        private static readonly TimeSpan _defaultHardDrive = new TimeSpan(0, 10, 0);

        private void processArgument(string lastArg, string arg)
        {
            // Plain values such as "600" reach here as lastArg and are skipped, because only a
            // token with a switch prefix starts an action.
            if (string.IsNullOrEmpty(lastArg)) return;

            // The prefix may be '/', '\' or '-'; a single prefix character is stripped, and names
            // that match no case fall through silently.
            if (!"/\\-".Contains(lastArg[0])) return;
            lastArg = lastArg.Substring(1);

            switch (lastArg.ToLowerInvariant())
            {
                case "?":
                case "help":
                    {
                        ShouldCreate = false;
                        Console.WriteLine(Resources.HelpString);
                        break;
                    }
				case "l":
				case "list":
					{
						ShouldCreate = false;
						ShouldList = true;
						break;
					}
                case "q":
                case "query":
                    {
						ShouldCreate = false;
                        ShouldQuery = true;
                        // The next token becomes the scheme only if it is not itself a switch: "/q
                        // Balanced" sets "Balanced", while "/q /l" leaves QueryScheme null.
                        if(!string.IsNullOrEmpty(arg) && !"/\\-".Contains(arg[0]))
						{
							QueryScheme = arg;
						}
                        break;
                    }
                case "standby-timeout":
                case "standby-timeout-ac":
                case "standby-timeout-dc":
                    {
                        // An invalid value prints a message and leaves ShouldCreate as it was.
                        if (setTimeouts(lastArg, arg, MaximumIdleTimeout, "standby"))
                        {
                            ShouldCreate = true;
                        }
                        break;
                    }
                case "monitor-timeout":
                case "monitor-timeout-ac":
                case "monitor-timeout-dc":
                    {
                        if (setTimeouts(lastArg, arg, MaximumVideoTimeout, "video"))
                        {
                            ShouldCreate = true;
                        }
                        break;
                    }
                case "disk-timeout":
                case "disk-timeout-ac":
                case "disk-timeout-dc":
                    {
                        if (setTimeouts(lastArg, arg, MaximumHardDriveTimeout, "disk"))
                        {
                            ShouldCreate = true;
                        }
                        break;
                    }
				case "enable-wakeonlan":
					{
						EnableWakeOnLan = true;
						// Only a null becomes false, so "/enable-wakeonlan" alone skips applying
						// power settings, but a timeout switch given earlier still keeps
						// ShouldCreate true.
						ShouldCreate = ShouldCreate ?? false;
						break;
					}
            }
        }



		/// <summary>
		/// Writes into the PowerTimeout object held by the parser, so the change is visible through
		/// its property; the suffix of the switch name selects AC, DC or both.
		/// </summary>
		private static bool setTimeouts(string lastArg, string arg, PowerTimeout timeout, string description)
		{
			TimeSpan timeoutSettings;
			if (!tryParseTimeout(arg, out timeoutSettings))
			{
				Console.WriteLine("Invalid {0} timeout value [{1}].  Must be either seconds or hh:mm:ss",
					description, arg);
				return false;
			}

			if (lastArg.EndsWith("-ac"))
			{
				timeout.Ac = timeoutSettings;
			}
			else if (lastArg.EndsWith("-dc"))
			{
				timeout.Dc = timeoutSettings;
			}
			else
			{
				timeout.Ac = timeout.Dc = timeoutSettings;
			}
			return true;
		}

        /// <summary>
        /// Text with a colon is read as hh:mm:ss, any other as seconds: "90" is 90 seconds, "1.5"
        /// 1.5 seconds.
        /// </summary>
        private static bool tryParseTimeout(string arg, out TimeSpan timeout)
        {
            // The colon check matters because TimeSpan.TryParse alone would accept "90" as 90
            // days; "00:01:30" passes here as 90 seconds.
            if (TimeSpan.TryParse(arg, out timeout) && arg.Contains(':'))
            {
                return true;
            }
            double seconds;
            if (!double.TryParse(arg, out seconds))
            {
                return false;
            }
            timeout = TimeSpan.FromSeconds(seconds);
            return true;
        }


    }
}
