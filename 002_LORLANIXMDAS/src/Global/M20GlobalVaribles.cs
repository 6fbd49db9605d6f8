/*
 * Holds constants shared across the application as static members: a fixed identifier string,
 * integer resource IDs, several enums with explicit or implied numeric values, and a short-date
 * format string. There is no logic here. Callers read each member through the class name, so the
 * numbers only mean something as keys both sides agree on. For example, M20ReportList passes
 * T_REP_DESC to GetResourceString to get a column title.
 */
namespace LORLANIX.MDAS.Global
{
    /// <summary>
    /// Every member is static or a nested type, so the class works as a container and is never
    /// instantiated for its data.
    /// </summary>
    public class M20GlobalVaribles
    {
        /// <summary>
        /// This is a static field rather than a const, so one value is shared by the whole process
        /// and is read when accessed instead of being compiled into callers.
        /// </summary>
        public static string iniID = "562CA219-AF4A-4F31-B744-2CA620DFECB0";

        // Separated out for form inter-compatiblity
        #region Resource Strings
        public static int T_BOTH_BLANK = 8001;
        /// <summary>
        /// The T_ values start at 8001 and are passed as keys to the resource lookup. For example,
        /// T_REP_PATH (8032) becomes the header text of the report path column.
        /// </summary>
        public static int T_NO_LOCK = 8002;
        public static int T_CREATED = 8003;
        public static int T_NO_MATCH = 8004;
        public static int T_CONF_COPY = 8005;
        public static int T_PROG_AUTH = 8006;
        public static int T_NO_RIGHT = 8007;
        public static int T_NO_SENSITIVE = 8008;
        public static int T_FLD_NAME = 8009;
        public static int T_UPDATE_BY = 8010;
        public static int T_UPDATED = 8011;
        public static int T_OLD_VAL = 8012;
        public static int T_CHG_TO = 8013;
        public static int T_OCC = 8014;
        public static int T_AUDIT = 8015;
        public static int T_DATA_ENTER = 8016;
        public static int T_FREE_TEXT = 8017;
        public static int T_LU_FLD = 8018;
        public static int T_CODE = 8019;
        public static int T_DESC = 8020;
        public static int T_CIHI = 8021;
        public static int T_VALID_FROM = 8022;
        public static int T_VALID_TO = 8023;
        public static int T_CHART = 8024;
        public static int T_F_NAME = 8025;
        public static int T_L_NAME = 8026;
        public static int T_A_DATE = 8027;
        public static int T_D_DATE = 8028;
        public static int T_MOD_NAME = 8029;
        public static int T_OK = 8030;
        public static int T_REP_DESC = 8031;
        public static int T_REP_PATH = 8032;
        public static int T_GENDER = 8033;
        public static int T_HCN = 8034;
        public static int T_DOB = 8035;
        public static int T_REC_FOUND = 8036;
        public static int T_NOT_DATE = 8037;
        public static int T_ENTRY_ERR = 8038;
        public static int T_AUDIT_CANCEL = 8039;
        public static int T_USER = 8040;
        public static int T_ACTION = 8041;
        public static int T_DATE = 8042;
        public static int T_UPDATE_NOTE = 8043;
        public static int T_REC_HISTORY = 8044;
        public static int T_MDAS_REPORT = 8045;
        public static int T_MDAS_LOGIN = 8046;
        public static int T_IGNORE_TAB = 8047;
        public static int T_REC_LOCKED_U = 8048;
        public static int T_SAVE_REC = 8049;
        public static int T_SAVE_ERR = 8050;
        public static int T_MDAS = 8051;
        public static int T_REC_LOCKED = 8052;
        public static int T_LOCK_REC = 8053;
        public static int T_PERM_LOCK = 8054;
        public static int T_REM_LOCK = 8055;
        public static int T_MRN = 8056;
        public static int T_GROUP = 8057;
        public static int T_NOTE = 8058;
        public static int T_NAME = 8059;
        public static int T_SCAN_NOTE = 8060;
        public static int T_INVALID_SENS = 8061;
        public static int T_TREE_VIEW = 8062;
        public static int T_GRID_VIEW = 8063;
        public static int T_THUMB_VIEW = 8064;
        public static int T_PRIVACY = 8065;
        public static int T_LAYER = 8066;
        public static int T_TWAIN_ERR = 8067;
        /// <summary>
        /// The numbering skips 8068 here, and 8085 and 8087 further on. IDs are not contiguous, so
        /// never derive one constant by adding an offset to another.
        /// </summary>
        public static int T_SCAN_NO_BAR = 8069;
        public static int T_SCAN_BAR = 8070;
        public static int T_IMPORT_DOC = 8071;
        public static int T_COPY_DOC = 8072;
        public static int T_ZOOM_OUT = 8073;
        public static int T_ZOOM_IN = 8074;
        public static int T_FIT_25 = 8075;
        public static int T_FIT_50 = 8076;
        public static int T_FIT_75 = 8077;
        public static int T_FIT_100 = 8078;
        public static int T_FIT_200 = 8079;
        public static int T_FIT_300 = 8080;
        public static int T_FIT_400 = 8081;
        public static int T_FIT_WIDTH = 8082;
        public static int T_FIT_HEIGHT = 8083;
        public static int T_FIT_SCREEN = 8084;
        public static int T_ROTATE_IMG = 8086;
        public static int T_PRINT = 8088;
        public static int T_EXPORT_JPG = 8089;
        public static int T_LAYER_MANAGE = 8090;
        public static int T_NEW_LAYER = 8091;
        public static int T_PRIVACY_LAYER = 8092;
        public static int T_LAYER_VISIBLE = 8093;
        public static int T_DELETE_LAYER = 8094;
        public static int T_SELECT_LAYER = 8095;
        public static int T_ELIPSE_TOOL = 8096;
        public static int T_SQUARE_TOOL = 8097;
        public static int T_TEXT_TOOL = 8098;
        public static int T_FREEDRAW_TOOL = 8099;
        public static int T_LINE_TOOL = 8100;
        public static int T_COLOUR_PALETTE = 8101;
        public static int T_INVALID_CREDENTIAL = 8102;
        public static int T_LAUNCH_ERR = 8103;
        public static int T_ACTION_DATE = 8104;
        public static int T_CURRENT_CHART = 8105;
        /// <summary>
        /// Add new keys after the highest number. Giving two constants the same value would make
        /// both resolve to the same text.
        /// </summary>
        public static int T_DOCUMENT_LINKING = 8106;

        #endregion

        #region Enums and Shortcuts
        /// <summary>
        /// NoAccess is pinned to 1 and the rest follow implicitly: Read=2, ReadWrite=3,
        /// ReadWriteAdd=4, ReadWriteAddDelete=5, ReadWriteAddDeletePurge=6. Inserting a member in
        /// the middle would shift every later value.
        /// </summary>
        public enum g_SecurityLevels
        {
            NoAccess = 1,
            Read,
            ReadWrite,
            ReadWriteAdd,
            ReadWriteAddDelete,
            ReadWriteAddDeletePurge
        }
        /// <summary>
        /// Values are explicit and run from 14 to 23 without gaps, so none is zero. Casting an int
        /// outside that range yields an unnamed enum value rather than an exception.
        /// </summary>
        public enum g_MDASDocumentType
        {
            MSWord = 14,
            MSExcel = 15,
            Bitmap = 16,
            JPEG = 17,
            Text = 18,
            TIFF = 19,
            Unknown = 20,
            Layer = 21,
            Scanned = 22,
            Outside = 23
        }
        /// <summary>
        /// Every member has an explicit number, and declaration order does not follow them. The
        /// used values are 1 to 7, 10 to 12, 23 and 24, leaving 8, 9 and 13 to 22 unassigned.
        /// </summary>
        public enum g_RecordUpdateType
        {
            DocumentPrinted = 10,
            DocumentImported = 7,
            LayerAdded = 5,
            LayerUpdated = 6,
            DocInfoUpdated = 4,
            DocumentUpdated = 3,
            RecView = 2,
            DocScan = 1,
            ReportViewed = 11,
            ReportPrinted = 12,
            ExportImage = 24,
            LinkDocument = 23
        }
        /// <summary>
        /// No explicit values, so Select is 0 and FreeHand is 5. Reordering the members changes the
        /// number behind each name.
        /// </summary>
        public enum g_LayerTools
        {
            Select,
            Square,
            Elipse,
            Text,
            Line,
            FreeHand
        }
        /// <summary>
        /// Implicit numbering from AdmitDate=0 to LastName=6, in the declared order.
        /// </summary>
        public enum g_SearchField
        {
            AdmitDate,
            Brithdate,
            Chart,
            DischargeDate,
            FirstName,
            HCN,
            LastName
        }
        /// <summary>
        /// This is a .NET custom format: four-digit year, then two-digit month and day. When
        /// formatting, '/' is replaced by the culture's date separator, so the output is not always
        /// a literal slash.
        /// </summary>
        public static string M20ShortDate = "yyyy/MM/dd";
        #endregion
    }
}
