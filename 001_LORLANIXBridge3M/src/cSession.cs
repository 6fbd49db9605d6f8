using System;

namespace LORLANIX.Bridge3M
{
    /// <summary>
    /// With Close the form closes when a session finishes. With Running it stays open.
    /// </summary>
    public enum eBridgeType
    {
        Close = 0, 
        Running = 1
    }

    public class cSession
    {
        public cSession()
        {
            DEBUG_MODE = false;
        }

        public bool DEBUG_MODE { get; private set; }

        public eBridgeType BridgeType { get; private set; }

        public string WinRecsFileName { get; private set; }
        public string ThreeMFileName { get; private set; }

        public void Initialize(string args)
        {
            // Close is the default until Parse reads the command line's type.
            BridgeType = eBridgeType.Close;

            Parse(Trim(args));
        }

        private string Trim(string args)
        {
            if(args == null)
            {
                return "";
            }

            args = args.Trim();

            // Skips ".exe" and the one character after it, the closing quote or a space, so
            // "C:\b.exe" TYPE=1 becomes TYPE=1, and a bare C:\b.exe becomes "".
            if (args.IndexOf(".exe") > 0)
            {
                return cVBMethods.Mid(args, args.IndexOf(".exe") + 5, 0).Trim();
            }

            return args;
        }

        /// <summary>
        /// Do not change this protocol!
        /// This protocol rely on WinRecs Parameters
        /// </summary>
        /// <param name="args"></param>
        private void Parse(string args)
        {
            string type = "";
            string interfaces = "";
            string batchOut = "";
            string checkString = "";

            bool isType = false;
            bool isInterface = false;
            bool isBatchOut = false;
            
            // A keyword matches only when the text gathered since the last reset equals it,
            // ignoring case and outer spaces, so keywords must come in order. For example, TYPE=1
            // INTERFACE=C:\a.inw3 BATCHOUT=C:\b.txt gives type "1", interface C:\a.inw3 and batch
            // out C:\b.txt.
            for (int i = 0; i < args.Length; i++)
            {
                if (isInterface)
                {
                    interfaces = interfaces + cVBMethods.Mid(args, i, 1);
                }

                if (isBatchOut)
                {
                    batchOut = batchOut + cVBMethods.Mid(args, i, 1);
                }

                if (isInterface)
                {
                    //check for input interface filename suffix of .inw3  
                    if (cVBMethods.Right(interfaces, 5) == ".inw3")
                    {
                        // The interface value stops at its first ".inw3". The current character is
                        // added to checkString after this reset, so it restarts as "3", which is
                        // why the batch keyword reads "3 BATCHOUT=".
                        checkString = "";
                        isInterface = false;
                    }
                }

                if (isType)
                {
                    checkString = "";
                    isType = false;
                    type = cVBMethods.Mid(args, i, 1);

                }
                else
                {
                    checkString = checkString + cVBMethods.Mid(args, i, 1);
                }


                if (checkString.Trim().ToUpper() == "TYPE=")
                {
                    isType = true;
                }
                else if (checkString.Trim().ToUpper() == "INTERFACE=")
                {
                    isInterface = true;
                }
                else if (checkString.Trim().ToUpper() == "3 BATCHOUT=")
                {
                    isBatchOut = true;
                }
            }

            // Without TYPE= the type defaults to "0", which is Close.
            if(type.Trim().Length == 0)
            {
                type = "0";
            }

            BridgeType = (eBridgeType)cVBMethods.ParseEnum(typeof(eBridgeType), type, 0);

            WinRecsFileName = interfaces;
            ThreeMFileName = batchOut;
        }
    }
}
