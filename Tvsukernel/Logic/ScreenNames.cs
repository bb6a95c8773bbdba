/*
 * Holds the screen title keys of the update flow as static read-only strings, in the same _TEXT
 * key style that ResourceManager.GetString takes, so each key has one shared spelling.
 */
using System.Windows;
using Tvsu.Util.Log;
using Tvsu.Environment;
using Tvsu.Beans;
using Tvsu.Nls;

namespace Tvsukernel.Logic
{
	public class ScreenNames
	{
        public ScreenNames()
        {
            
        }
        
        /// <summary>
        /// Static readonly rather than const, so other assemblies read these values at run time
        /// instead of copying them in at compile time.
        /// </summary>
        public static readonly string WELCOME="WELCOME_TEXT";
        public static readonly string SEARCH_PROGRESS="SEARCHING_FOR_UPDATES_TEXT";
        public static readonly string USER_INFORMATION="USER_INFORMATION_TEXT";
        
        public static readonly string PICK_LIST="PICK_LIST_TEXT";
        public static readonly string REVIEW_UPDATES="REVIEW_UPDATES_TEXT";
        public static readonly string INSTALL_PROGRESS="DOWNLOADING_AND_INSTALLING_TEXT";
        public static readonly string RESULTS="RESULTS_TEXT";
        
        public static readonly string UP_TO_DATE="UP_TO_DATE_TEXT";
        public static readonly string DEFERRED="INSTALL_DEFERRED_TEXT";
        public static readonly string SCHEDULE_UPDATES="SCHEDULE_UPDATES_TEXT";
        public static readonly string HISTORY="HISTORY_TEXT";
        public static readonly string HIDDEN="RESTORE_HIDDEN_TEXT";
        public static readonly string LENOVOOFFER = "LENOVOOFFER_TEXT";
    }
}
