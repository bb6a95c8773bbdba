/*
 * Keeps an automatic-update schedule in two forms at once: string keys such as "YES", "MONTHLY" or
 * "14:30", and typed values such as a bool, ints and a time string. Validate turns the keys into
 * values, and when a key is missing or cannot be parsed it logs at Fine level and uses a default.
 * The key getters mostly rebuild the keys from the current values. The frequency value decides how
 * the run-on day is read: a weekday name when weekly (0) and a day number when monthly. Set the
 * keys before calling Validate, and set FrequencyKey before RunOnKey, because the RunOnKey setter
 * branches on the stored frequency.
 */
using System;
using System.Linq;
using Tvsu.Util.Log;

namespace Tvsu.Util
{
    public class SchedulerInfo
    {

        private string enabledkey;
        private string typeofupdateskey;
        private string frequencykey;
        private string runonkey;
        private string runatkey;
        private string notificationkey;
        private bool enabled;
        private int typeofupdates;
        private int frequency;
        private int runon;
        private string runat;
        private int notification;
        private bool includeRebootPack;
        TvsuLogger logger = TvsuLogger.Instance;

        public SchedulerInfo()
        {
        }
      
        /// <summary>
        /// Numbered Sunday = 0 through Saturday = 6; the RunOnKey getter and Validate map weekly
        /// run-on days through these names.
        /// </summary>
        private enum DaysOfWeek 
        {

            SUNDAY = 0,
            MONDAY = 1,
            TUESDAY = 2,
            WEDNESDAY = 3,
            THURSDAY = 4,
            FRIDAY = 5,
            SATURDAY = 6

        }

        /// <summary>
        /// Only the names matter here: Validate turns YES into true and NO into false and ignores
        /// these numbers.
        /// </summary>
        private enum EnabledEnum
        {
            YES = 0,
            NO = 1

        }

        private enum FrequencyEnum
        {
            WEEKLY = 0,
            MONTHLY = 1

        }

        /// <summary>
        /// These numbers are what Validate stores in typeofupdates, e.g. "recommended" becomes 1.
        /// </summary>
        public enum UpdateTypeEnum
        {
            CRITICAL = 0,
            RECOMMENDED = 1,
            ALL = 2,
        }

        /// <summary>
        /// Its numbers are stored in notification; NOTIFY (1) is the value Validate falls back to
        /// when the key cannot be read.
        /// </summary>
        private enum NotifyOptionsEnum
        {
            DOWNLOADANDINSTALL = 0,
            NOTIFY = 1,
            DOWNLOAD = 2
        }

        //property keys
        public string EnabledKey
        {
            get
            {
                // Reading this overwrites enabledkey from the bool. A key that is set and then
                // read back before Validate is therefore replaced: set "YES" while enabled is
                // still false and it reads "NO", which is what Validate then sees.
                enabledkey = (enabled ? "YES" : "NO");
                return this.enabledkey;
            }
            set
            {
                this.enabledkey = value;     
            }
        }

        public string TypeOfUpdatesKey
        {
            get
            {
                return this.typeofupdateskey;
            }
            set
            {
                this.typeofupdateskey = value;
            }
        }

        public string FrequencyKey
        {
            get
            {
                try
                {
                    // Turns the stored number into its enum name, e.g. 0 becomes "WEEKLY" and 1
                    // becomes "MONTHLY".
                    frequencykey = Enum.Parse(typeof(FrequencyEnum), frequency.ToString(), true).ToString();
                }
                //default on problems
                catch (Exception)
                {
                    frequencykey = "WEEKLY";
                    frequency = 0;
                }

                return frequencykey;
             
            }
            set
            {
                if (value != null)
                {
                    try
                    {
                        this.frequencykey = value;
                        // The parse ignores case, so "monthly" and "1" both give 1; input that
                        // does not parse, and null, reset the key to WEEKLY (0).
                        frequency = (int)Enum.Parse(typeof(FrequencyEnum), frequencykey, true);
                    }
                    //default on problems
                    catch (Exception)
                    {
                        frequencykey = "WEEKLY";
                        frequency = 0;
                    }
                }
                else
                {
                    frequencykey = "WEEKLY";
                    frequency = 0;
                }

            }
        }

        public string RunOnKey
        {
            get
            {
             // A weekly schedule shows the day name, e.g. runon 3 gives "WEDNESDAY"; a monthly
             // schedule shows the number itself, e.g. 15 gives "15".
             if (this.frequency == 0)
                {
                    try
                    {
                        runonkey = Enum.Parse(typeof(DaysOfWeek), runon.ToString(), true).ToString();
                    }
                    //default on problems
                    catch (Exception)
                    {
                        runonkey = "MONDAY";
                        runon = 1;
                    }
                }
                else
                    runonkey = runon.ToString();
                return runonkey;
               
            }
            set
            {
                if (value != null)
                {
                    if (frequency == 0)
                    {
                        try
                        {
                            this.runonkey = value;
                            // The day name is parsed ignoring case, e.g. "friday" gives 5; a name
                            // that is not recognized falls back to MONDAY (1).
                            runon =  (int)Enum.Parse(typeof(DayOfWeek), runonkey, true);
                        }
                        //default on problems
                        catch (Exception)
                        {
                            runon = 1;
                            runonkey = "MONDAY";
                        }
                    }
                    else
                    {
                        this.runonkey = value;
                        // A monthly key is read as a number. No catch surrounds this, so text that
                        // Convert.ToInt16 rejects throws to the caller.
                        runon = Convert.ToInt16(value);
                    }
                }
                else
                {
                    // Null resets the day to 1, shown as "MONDAY" when weekly or "1" when monthly.
                    runon = 1;
                    if (frequency == 0)
                        runonkey = "MONDAY";
                    else
                        runonkey = runon.ToString();
                }              
            }   
        }

        public string RunAtKey
        {
            get
            {
                // A null time reads back as an empty string.
                runatkey = ((runat == null) ? "" : runat);
                return runatkey;
            }
            set
            {
                // Unlike the other key setters, this one also sets the value directly, before
                // Validate has checked it.
                this.runatkey = value;
                this.runat = runatkey;
            }

        }


        public string NotifyOptionsKey
        {
            get
            {
                notificationkey = Enum.Parse(typeof(NotifyOptionsEnum), notification.ToString(), true).ToString();
                // Validate looks for the suffix added here to set IncludReboot, so a key read here
                // and set back round-trips, e.g. notification 1 with reboot on gives "NOTIFY
                // -INCLUDEREBOOT".
                if (IncludReboot == true)
                {
                    this.notificationkey = this.notificationkey + " -INCLUDEREBOOT";
                }
                
                return notificationkey;
            }
            set
            {
                this.notificationkey = value;
            }
        }

        public bool IncludReboot
        { 
           get
                {
                    return includeRebootPack;
                }
           set
                {
                    includeRebootPack = value;
                }
       }

       
        
        //property values
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        public int TypeOfUpdates
        {
            get
            {
                return this.typeofupdates;
            }
            set
            {
                this.typeofupdates = value;
            }
        }

        public int Frequency
        {
            get
            {
                return this.frequency;
            }
            set
            {
                 this.frequency = value;
            }
        }

        public int RunOn
        {
            get
            {
                return this.runon;
            }
            set
            {
                this.runon = value;
            }
        }

        public string RunAt
        {
            get
            {
                return this.runat;
            }
            set
            {
                this.runat = value;
            }
        }

        public int NotifyOptions
        {
            get
            {
                return this.notification;
            }

            set 
            {
                this.notification = value;
            }
        }
        
        public void Validate()
        {

            //Enabled in value
            try
            {
                // The parse ignores case, so "yes" gives true; null or any other text throws and
                // ends in false.
                switch ((EnabledEnum)Enum.Parse(typeof(EnabledEnum), enabledkey, true)){
                case EnabledEnum.YES:
                    {
                        this.enabled = true;
                        break;
                    }
                case EnabledEnum.NO:
                    {
                        this.enabled = false;
                        break;
                    }
                }

            }
            //default on problems
            catch (Exception)
            {
                logger.Fine("Error parsing " + enabledkey + " as <EnabledEnum>, will use default (false).");
                this.enabled = false;
            }
            //UpdateType in value

            try 
            {
                // If the parse fails, typeofupdates keeps its previous value, which is 0
                // (CRITICAL) on a new object.
                this.typeofupdates = (int)Enum.Parse(typeof(UpdateTypeEnum), typeofupdateskey, true);
             }
            //default on problems
            catch (Exception)
            {
                logger.Fine("Error parsing " + typeofupdateskey + " as <UpdateTypeEnum>, will use default (Critical).");
                }
            
            // Frequency in value
            try
            {
                // If the parse fails, frequency keeps its previous value, which is 0 (WEEKLY) on a
                // new object.
                this.frequency = (int)Enum.Parse(typeof(FrequencyEnum), frequencykey, true);
            }
            //default on problems
            catch (Exception)
            {
                logger.Fine("Error parsing " + frequencykey + " as <FrequencyEnum>, will use default (Weekly).");
            }
            
            //RunOn in value
            if (frequency == 0)
            {
                // The run-on key is read only after frequency, so the newly parsed frequency
                // chooses between the weekday and day-number formats.
                try
                {
                    // This parse is case-sensitive, so only upper-case names such as "FRIDAY" (5)
                    // match; any other text falls back to 1.
                    this.runon = (int)Enum.Parse(typeof(DaysOfWeek), runonkey, false);
                }
                //default on problems
                catch (Exception)
                {
                    logger.Fine("Error parsing " + runonkey + " as <DaysOfWeek>, will use default (Monday).");
                    this.runon = 1;
                }
            }
            else //assume is a number 1-28
            {
                try
                {
                    // Day numbers 0 through 28 are accepted, e.g. "15" gives 15, while "31" and
                    // text that is not a number become 0.
                    this.runon= int.Parse(runonkey);
                    //range of day of month
                        if ((runon < 0) || (runon > 28))
                        {
                            logger.Fine("Error in range of <RunOn>, will use default (1).");
                            this.runon = 0;
                        }    
                }
                //default on problems
                catch (Exception)
                {
                    logger.Fine("Error parsing " + runonkey + " as <int>, will use default (1).");
                    this.runon = 0;
                }
            }
            
            //RunAt in value
            try
            {
                int hours = 0;
                int minutes = 0;

                // Hours come from the text before the first colon and minutes from the field after
                // it. So "7:30" gives 7 and 30, "7:30:15" gives 7 and 30 with the seconds ignored,
                // and "7" sets only the hour.
                if (runatkey.IndexOf(":") != -1)
                {    
                    //at pattern
                    hours = int.Parse(runatkey.Substring(0, runatkey.IndexOf(":")));

                    string minString = runatkey.Substring(runatkey.IndexOf(":") + 1);
                    if (minString.IndexOf(":") != -1)
                        minutes = int.Parse(minString.Substring(0, minString.IndexOf(":")));
                    else
                        minutes = int.Parse(runatkey.Substring(runatkey.IndexOf(":") + 1));
                }
                else
                    hours = int.Parse(runatkey);

                // A time that is out of range or does not parse becomes "0:00", e.g. "24:00" fails
                // the hour check. A valid key is stored as written, with ":00" added only when it
                // had no colon, e.g. "7" becomes "7:00".
                if ((hours < 0) || (hours > 23) || (minutes < 0) || (minutes > 59))
                {
                    logger.Fine("Error in range of <RunAt>, will use default (12:00 PM).");
                    this.runat = "0:00";
                }
                else
                    this.runat = ((runatkey.IndexOf(":") == -1) ? runatkey + ":00" : runatkey);
            }
            catch (Exception)
            {
                logger.Fine("Error parsing " + runatkey + " as <int>, will use default (12:00 PM).");
                this.runat = "0:00";
            }

            try
            {
                string nt = null;
                // This flag is only ever set to true here, so a key without the suffix leaves an
                // earlier true in place. The option name is the text before the first space, e.g.
                // "DOWNLOAD -INCLUDEREBOOT" gives DOWNLOAD (2).
                if (notificationkey.Contains("-INCLUDEREBOOT") == true)
                {
                    this.IncludReboot = true;
                    nt = notificationkey.Substring(0, notificationkey.IndexOf(" "));
                }
                else
                    nt = notificationkey;
                NotifyOptionsEnum notificationenum = (NotifyOptionsEnum)Enum.Parse(typeof(NotifyOptionsEnum), nt, true);
                this.notification = (int)notificationenum;
            }


            //default on problems
            catch (Exception)
            {
                logger.Fine("Error parsing " + notificationkey + " as <int>, will use default (Notify).");
                // A null or unknown key falls back to NOTIFY (1).
                this.notification = 1;
            }
        }

        public override string ToString()
        {
            // Each line pairs a value with its key, value first, e.g. "1 = MONTHLY".
            return "SchedulerInfo contents: \n"
                + this.enabled.ToString() + " = " + this.enabledkey + "\n"
                + this.typeofupdates.ToString() + " = " + this.typeofupdateskey + "\n"
                + this.frequency + " = " + this.frequencykey + "\n"
                + this.runon.ToString() + " = " + this.runonkey + "\n"
                + this.runat + " = " + runatkey + "\n"
                + this.notification.ToString() + " = " + this.notificationkey;
        }
    }
}
