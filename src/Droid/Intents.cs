/*
 * Holds string keys for intent extras and saved instance state, so whoever writes a value and
 * whoever reads it use the same name.
 */
using Android.App;
using Android.Support.V4.App;

namespace JalvaLix.Droid
{
    public static class Intents
    {
        /// <summary>
        /// Key under which LoginActivity reads the hostname from its intent and stores it in saved
        /// state.
        /// </summary>
        public static string Hostname = "hostname";
        public static string HostnameViewModel = "hostnameViewModel";
        public static string HideBackButton = "Hide_Back_Button";
        public static string GoToLogin = "GoToLogin";
        public static string GoToHostname = "GoToHostname";        
        public static string IncomingMessage = "IncomingMessage";
		public static string BoardId = "BoardId";
		public static string CardId = "CardId";
		public static string LaneId = "LaneId";
        public static string IsDeeplink = "IsDeeplink";
        public static string Caller = "Caller";
        public static string StartNew = "StartNew";
         public static string IsAddTask = "isAddTask";
        public static string Lane = "Lane";
        public static string TaskBoard = "TaskBoard";
        public static string BoardLite = "BoardLite";
        public static string TaskBoardParentCard = "TaskBoardParentCard";
    }
}
