namespace LORLANIX.Bridge3M
{
    public class Session
    {
        public Session()
        {
            this.DEBUG_MODE = false;
        }

        public bool DEBUG_MODE { get; private set; }
        public eBridgeType BridgeType { get; private set; }
        public string WinRecsFileName { get; private set; }
        public string ThreeMFileName { get; private set; }

        public void Initialize(string args)
        {
            this.BridgeType = eBridgeType.Close;
            Parse(Trim(args));
        }

		private string Trim(string args)
		{
            if (args == null)                    return "";
            args = args.Trim();
            // Drops everything up to and including ".exe" and one more character, such as a
            // closing quote or space; a bare path gives "". An ".exe" at index 0 is not stripped.
            if (args.IndexOf(".exe") > 0)        return args.Mid(args.IndexOf(".exe") + 5, 0).Trim();

            return args;
		}

		/// <summary>
		/// Scans one character at a time, matching keywords against the accumulated text. "TYPE=1
		/// INTERFACE=C:\a.inw3 BATCHOUT=out.txt" gives type "1", WinRecs file "C:\a.inw3" and 3M
		/// file "out.txt".
		/// </summary>
		private void Parse(string args)
		{
            string sType = "";
            string sWinRecsFileName = "";
            string sThreeMFileName = "";

            bool TypeFlag = false;
            bool WrFlag = false;
            bool FileOutFlag = false;

            string code = "";

            for (int i = 0; i < args.Length; i++)
            {

                if (WrFlag == true)
                {
                    sWinRecsFileName = sWinRecsFileName + args.Mid(i, 1);
                }

                if (FileOutFlag == true)
                {
                    sThreeMFileName = sThreeMFileName + args.Mid(i, 1);
                }

                if (WrFlag == true)
                {
                    // The WinRecs name ends at the first ".inw3", which stays in the name. The
                    // match is case-sensitive, so ".INW3" does not end it.
                    if (sWinRecsFileName.Right(5) == ".inw3")
                    {
                        code = "";
                        WrFlag = false;
                    }
                }

                if (TypeFlag == true)
                {
                    code = "";
                    TypeFlag = false;
                    // Only one character is taken, so "TYPE=12" yields "1".
                    sType = args.Mid(i, 1);
                }
                else
                {
                    code = code + args.Mid(i, 1);
                }

                if (code.Trim().ToUpper() == "TYPE=")
                {
                    TypeFlag = true;
                }
                else if (code.Trim().ToUpper() == "INTERFACE=")
                {
                    WrFlag = true;
                }
                else if (code.Trim().ToUpper() == "3 BATCHOUT=")
                {
                    // FileOutFlag is never cleared, so everything after "3 BATCHOUT=" becomes the
                    // 3M file name.
                    FileOutFlag = true;
                }
            }
            // A missing type becomes "0" before ToEnum. Unparsable text falls back to Close.
            if (sType.Trim().Length == 0)
            {
                sType = "0";
            }
            this.BridgeType = sType.ToEnum(eBridgeType.Close);
            this.WinRecsFileName = sWinRecsFileName;
            this.ThreeMFileName = sThreeMFileName;
		}
    }
}
