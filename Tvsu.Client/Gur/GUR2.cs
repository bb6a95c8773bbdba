/*
 * Decides whether one update package applies to this machine by evaluating the detection rules in
 * its parsed package element. A GUR2 is built by CreateGur, or given its update through
 * SetXmlDescriptor, and gets the system data parser before any rule is evaluated.
 * GetInstalledVersion finds an installed version by the package's detect type, and
 * EvaluateDetectVersion turns that string into a result. EvaluateDetectInstall,
 * EvaluateDependencies and EvaluateSeverityOverride each walk a rule tree through EvaluateSection
 * and EvaluateRule. When the environment's debug setting is "YES", each section is also run
 * through a GurDebugger that writes a rules output file. The static CandidateUpdates list is
 * shared by all instances and is where co-requisite updates are looked up.
 */
using System;
using System.Collections;
using System.Text;
using Telrevex.XmlPackageProcessor;
using Telrevex.Util;
using Telrevex.Util.Log;
using Tvsu.Environment;
using Tvsu.Util.Log;
using Tvsu.Util;
using System.IO;
using Tvsu.Beans;
using Tvsu.Egather;

namespace Tvsu.Gur
{
	/// <summary>
	/// This class is used for processing GUR XML files and evaluating GUR rules
	/// </summary>
	public class GUR2
	{
		#region variables
		/// <summary>
		/// System data parser that detection methods, service version lookups and the debugger read
		/// from; it must be set before any evaluation.
		/// </summary>
		private EgatherParser egatherParser;
		/// <summary>
		/// Parsed package of the current update; every Evaluate method and GetInstalledVersion read
		/// their rules from it, so it must be set first.
		/// </summary>
		private PackageElement package;
        private Tvsu.Beans.Update currentUpdate;
		//Debug
		private GurDebugger gD;
		private EnvironmentManager em;

        /// <summary>
        /// Filled only by EvaluateDependencies(true); stays null when no co-requisite matched.
        /// </summary>
        private Tvsu.Beans.Update[] coreqUpdates;
        /// <summary>
        /// Static, so one list is shared by every GUR2; it must be set before coreqs can be found.
        /// </summary>
        private static Tvsu.Beans.Update[] candidateUpdates;
		#endregion variables

        static private TvsuLogger logger = TvsuLogger.Instance;

        #region properties
        public static Update[] CandidateUpdates
        {
            get { return GUR2.candidateUpdates; }
            set { GUR2.candidateUpdates = value; }
        }

        public Update[] CoreqUpdates
        {
            get { return this.coreqUpdates; }
        }

        /// <summary>
        /// Parser to be used in GUR for Egather Rules
        /// </summary>
        public EgatherParser EGatherParser
        {
            get { return this.egatherParser; }
            set
            {
                if (value == null)
                {
                    // Rejecting null here means a parser that is missing aborts CreateGur, whose
                    // catch wraps the exception in a GurException.
                    throw new NullReferenceException("Parser cannot be null");
                }
                this.egatherParser = value;
            }
        }
		#endregion properties

        #region methods
        public GUR2()
        {
            this.em = EnvironmentManager.Instance;

            // egatherParser is still null at this point, so the debugger starts without a parser;
            // the evaluation methods assign gD.Parser before using it.
            if (this.em.DebugEnable.Equals("YES"))
            {
                this.gD = new GurDebugger((egatherParser));
            }
        }

        /// <summary>
        /// Alternative to CreateGur for pointing this instance at another update; it sets the
        /// package and update but not the parser.
        /// </summary>
        public void SetXmlDescriptor(Update ud)
        {
            this.package = ud.Package;
            this.currentUpdate = ud;
            if (this.em.DebugEnable.Equals("YES"))
            {
                this.gD.Start(ud.FileName);
            }
        }
		/// <summary>
		/// Takes the string from GetInstalledVersion and reports true when a version was found.
		/// </summary>
		public bool EvaluateDetectVersion(string InstalledVersion)
		{
            logger.Logger.Log(Level.FINE, "Evaluating rule");
			bool RuleResult = false;

			try
			{
                // Only an exact empty string gives false; a null version still compares unequal to
                // String.Empty and so gives true.
                RuleResult = (String.Empty != InstalledVersion);
			}
            catch (Exception e)
			{
                logger.Logger.Log(Level.SEVERE, "Error evaluating rule", e);

                RuleResult = false;
			}

            logger.Logger.Log(Level.FINE, "Rule result: " + RuleResult.ToString());
            // If GUR Debugger is Enabled
            if (this.em.DebugEnable.Equals("YES"))
            {
                // Hands the current parser to the debugger, whose constructor got a parser that
                // was still null.
                this.gD.Parser = this.EGatherParser;
                //get into Detect Version
                for (int i = 0; i < this.gD.root.GetSons().Length; i++)
                {
                    try
                    {
                        if (gD.root.GetSons()[i].Id.Equals("DetectVersion"))
                        {
                            this.gD.EvaluateNode(gD.root.GetSons()[i], this.package.compatiblePackage);
                            // The debugger's own evaluation is overwritten with the real rule
                            // result so the log shows what was decided.
                            gD.root.GetSons()[i].Status = RuleResult;
                            gD.root.GetSons()[i].Eval = RuleResult.ToString();

                            string LogIt = System.Environment.NewLine + "-" + gD.root.Id
                                + System.Environment.NewLine
                                + gD.root.GetSons()[i].SonsString(1, 2);

                            gD.LogIt(LogIt);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Severe("GurDebugger DetectVersion Exception!!!" + "\n"
                            + ex.Message + "\n" + ex.StackTrace);
                    }
                }
            }
            return RuleResult;
		}

		/// <summary>
		/// Given a GUR XML File it returns the version we have installed on our computer
		/// detection is done using the different detect types. If it does not match anyone of them
		/// empty string is returned
		/// </summary>
		/// <param name="showflag">if true, the rule is visible for customers</param>
		/// <returns>the installed version, empty string if we cannot match any detection type, or there is not
		/// a detect node in the GUR XML file</returns>
		public string GetInstalledVersion(ref bool showflag)
		{
			// Stays empty when there is no DetectVersion node, when no entry yields a version, or
			// when an exception is caught.
			string InstalledVersion = string.Empty;
			DetectVersionElement dve = package.DetectVersion;
			try
			{
				if (dve != null)
				{
					//if this registry key was redirected from 32-bit environment to 64-bit
					bool b64SwapFlag = false;
					bool b64ShowFlag = true;
					// Set only when a DetectVersion node exists; otherwise the caller's value is
					// left as it was.
					showflag = dve.ShowFlag;
					//find out which Detect type do we have
					switch (dve.Type)
					{
						case DetectVersionType.DetectFileVersion:
							for (int i = 0; i < dve.DetectFileVersion.Length; i++)
							{
								StringBuilder sb = new StringBuilder();
								// A successful lookup replaces the entry's Version; on failure any
								// Version the entry already had is kept and may still be used
								// below.
								if (VersionUtilities.GetVersionByFile(Update.Substitute(dve.DetectFileVersion[i].FilePath),
									sb))
								{
									dve.DetectFileVersion[i].Version = sb.ToString();
								}
								// The first entry, in document order, with a non-empty version
								// wins and ends the search.
								if (dve.DetectFileVersion[i].Version != null &&
									dve.DetectFileVersion[i].Version.Length > 0)
								{
									InstalledVersion = dve.DetectFileVersion[i].Version;
									break;
								}
							}

							break;

						case DetectVersionType.DetectInfVersion:
							for (int i = 0; i < dve.DetectInfVersion.Length; i++)
							{
								StringBuilder sb_version = new StringBuilder();
								StringBuilder sb_timestamp = new StringBuilder();
								string PnPID = dve.DetectInfVersion[i].PnPID;
								bool bPnPIDNotFound = false;
								// bPnPIDNotFound is set by the lookup and is checked separately
								// from its return value.
								if (VersionUtilities.GetVersionAndDateByPnPID(PnPID, sb_version, sb_timestamp, ref bPnPIDNotFound))
								{
									dve.DetectInfVersion[i].Version = sb_version.ToString();
								}
								if (dve.DetectInfVersion[i].Version != null &&
									dve.DetectInfVersion[i].Version.Length > 0)
								{
									// Driver not found
									if (bPnPIDNotFound)
									{
										InstalledVersion = string.Empty;
										break;
									}

									InstalledVersion = dve.DetectInfVersion[i].Version;
									break;
								}
							}
							break;

						case DetectVersionType.DetectRegistryVersion:
							for (int i = 0; i < dve.DetectRegistryVersion.Length; i++)
							{
								StringBuilder sb = new StringBuilder();
								string Key = dve.DetectRegistryVersion[i].Key;
								string ValueName = dve.DetectRegistryVersion[i].ValueName;
								// The same key is read with the flag false first and then true;
								// either success replaces the entry's Version.
								if (VersionUtilities.GetVersionByReg(Key, ValueName, b64SwapFlag, sb))
								{
									dve.DetectRegistryVersion[i].Version = sb.ToString();
								}
								else if (VersionUtilities.GetVersionByReg(Key, ValueName, b64ShowFlag, sb))
								{
									dve.DetectRegistryVersion[i].Version = sb.ToString();
								}
								if (dve.DetectRegistryVersion[i].Version != null &&
									dve.DetectRegistryVersion[i].Version.Length > 0)
								{
									InstalledVersion = dve.DetectRegistryVersion[i].Version;
									break;
								}
							}

							break;

						case DetectVersionType.DetectServiceVersion:
							for (int i = 0; i < dve.DetectServiceVersion.Length; i++)
							{
								// Versions come from the driver list already gathered by the
								// parser, not from a new system query.
								Tvsu.Egather.EgatherParser.DriverInformation[] driverInformationArray = egatherParser.DriverInfo;
								for (int j = 0; j < driverInformationArray.Length; j++)
								{
									// Names are compared without case, and a matching service with
									// an empty version is skipped.
									if (String.Compare(dve.DetectServiceVersion[i].ServiceName, 
	                                    driverInformationArray[j].ServiceName, 
	                                    true, System.Globalization.CultureInfo.InvariantCulture) == 0
	                                    &&
	                                    string.Empty != driverInformationArray[j].ServiceVersion)
									{
										InstalledVersion = driverInformationArray[j].ServiceVersion.Replace(",", ".").Replace(" ", "");            
										// This break leaves only the inner loop, so a match for a
										// later DetectServiceVersion entry replaces an earlier
										// one.
										break;
									}
								}
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				logger.Logger.Log(Level.SEVERE, "Error get installed version", ex);
				// Besides the log, the failure is reported as an applicability exception naming
				// the update, the rule and the detect type.
				if (currentUpdate != null)
				{
					string updateId = currentUpdate.Id;
					string updateTitle = currentUpdate.Title;
					string ruleName = "DetectVersion";
					DetectVersionType detectType = dve.Type;
					MetricCollection.ApplicabilityException(updateId, updateTitle, ruleName, EnumName.Of(detectType),
						ex.GetType()?.ToString() + "," + ex.Message);
				}
			}

			// Errors never reach the caller; they come back as an empty string, which
			// EvaluateDetectVersion treats as false.
			return InstalledVersion;
		}
		/// <summary>
		/// Evaluates the DetectInstall rule: true when the update is already installed.
		/// </summary>
		public bool EvaluateDetectInstall()
		{
			// The inbox driver flag only matters for SeverityOverride, so here it is discarded.
			bool isInboxDriver = false;
			// A missing DetectInstall section means the update is not installed.
			if (package.DetectInstall == null || package.DetectInstall.Rule == null)
			{
				return false;
			}
			return EvaluateSection("DetectInstall", package.DetectInstall.Rule, false, ref isInboxDriver);
		}

		/// <summary>
		/// Evaluates the Dependencies rule: true when the update applies to this system. With loadCoreqs set
		/// (search) the candidate updates named by its _Coreq rules are kept in CoreqUpdates.
		/// </summary>
		public bool EvaluateDependencies(bool loadCoreqs)
		{
			bool isInboxDriver = false;
			if (loadCoreqs)
			{
				// Co-requisites are loaded before the section check, so they are found even when
				// there is no Dependencies rule.
				this.coreqUpdates = GetUpdateCoreqs(currentUpdate);
			}
			// A missing Dependencies section means the update applies.
			if (package.Dependencies == null || package.Dependencies.Rule == null)
			{
				return true;
			}
			return EvaluateSection("Dependencies", package.Dependencies.Rule, false, ref isInboxDriver);
		}

		/// <summary>
		/// Evaluates the SeverityOverride rule: true when the override severity applies. A driver rule matched
		/// by an inbox driver sets isInboxDriver and does not count.
		/// </summary>
		public bool EvaluateSeverityOverride(ref bool isInboxDriver)
		{
			// With no SeverityOverride rule the override never applies and isInboxDriver is left
			// unchanged.
			if (package.SeverityOverride == null || package.SeverityOverride.Rule == null)
			{
				return false;
			}
			return EvaluateSection("SeverityOverride", package.SeverityOverride.Rule, true, ref isInboxDriver);
		}

		private bool EvaluateSection(string section, IRule rule, bool isForSeverityOverride, ref bool isInboxDriver)
		{
			logger.Logger.Log(Level.FINE, "Evaluating " + section);
			// A new evaluator is built for each section, so no evaluator state carries from one
			// section to the next.
			bool result = EvaluateRule(new DetectionMethodEvaluator(egatherParser), rule, isForSeverityOverride, ref isInboxDriver);
			logger.Logger.Log(Level.FINE, section + " result: " + result);
			if (this.em.DebugEnable.Equals("YES") && this.gD != null && this.gD.root != null)
			{
				this.gD.Parser = this.EGatherParser;
				// Every child of the debugger root whose Id matches the section name is evaluated
				// and logged, but the debugger's result never changes the returned result.
				foreach (Node node in gD.root.GetSons())
				{
					if (node.Id.Equals(section))
					{
						this.gD.EvaluateNode(node, this.package.compatiblePackage);
						gD.LogIt(System.Environment.NewLine + "-" + gD.root.Id + System.Environment.NewLine + node.SonsString(1, 2));
					}
				}
			}
			return result;
		}

		// And: every rule holds; Or: one rule holds; Not: the rule does not hold; else a detection method.
		private bool EvaluateRule(DetectionMethodEvaluator evaluator, IRule rule, bool isForSeverityOverride, ref bool isInboxDriver)
		{
			// Anything that does not enclose other rules is a leaf and goes to the detection
			// method evaluator.
			ILogicalEnclosure enclosure = rule as ILogicalEnclosure;
			if (enclosure == null)
			{
				return evaluator.EvalDetectionMethod(rule, isForSeverityOverride, ref isInboxDriver);
			}
			switch (rule.ElementName)
			{
				case "Or":
					// Stops at the first child that holds, so later children are not evaluated and
					// cannot change isInboxDriver; for children false, true, false the third is
					// never reached.
					foreach (IRule child in enclosure.Rules)
					{
						if (EvaluateRule(evaluator, child, isForSeverityOverride, ref isInboxDriver))
						{
							return true;
						}
					}
					return false;
				case "Not":
					// Only the first child counts, and a Not with no children gives true.
					foreach (IRule child in enclosure.Rules)
					{
						return !EvaluateRule(evaluator, child, isForSeverityOverride, ref isInboxDriver);
					}
					return true;
				default:
					// Covers "And" and any other enclosing element name; it stops at the first
					// child that fails, and an empty enclosure gives true.
					foreach (IRule child in enclosure.Rules)
					{
						if (!EvaluateRule(evaluator, child, isForSeverityOverride, ref isInboxDriver))
						{
							return false;
						}
					}
					return true;
			}
		}
		#endregion methods
    
        #region Static Methods

        /// <summary>
        /// Returns null when CandidateUpdates is unset, when the package names no coreqs, or when
        /// no candidate matches.
        /// </summary>
        public static Update[] GetUpdateCoreqs(Update update)
        {
            if (CandidateUpdates != null)
            {
                ArrayList list = new ArrayList();

                // Coreq names are read from the update's own file, whose path is LocalPath and
                // FileName joined with no separator added.
                var loader = new CoreqLoader(update.LocalPath + update.FileName);
                string[] coreqs = loader.CoreqNames;

                if (coreqs != null)
                {
                    foreach (String coreq in coreqs)
                    {
                        foreach (Update u in CandidateUpdates)
                        {
                            // For each name, the first candidate whose package name matches
                            // without case is taken, skipping the update itself and any candidate
                            // already taken, so two equal names cannot add the same update twice.
                            if (!Object.ReferenceEquals(u, update) &&
                                u.Package.Name.ToLower() == coreq.ToLower() &&
                                list.IndexOf(u) < 0)
                            {
                                list.Add(u);
                                break;
                            }
                        }
                    }

                    if (list.Count <= 0)
                    {
                        return null;
                    }

                    return list.ToArray(typeof(Update)) as Update[];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Always uses the full system data parser.
        /// </summary>
        public static GUR2 CreateGur(Update update)
        {
            var gur = new GUR2();

            try
            {
                gur.currentUpdate = update;
                gur.package = update.Package;

                // The parser setter throws if the full data is null, which the catch below turns
                // into a GurException.
                gur.EGatherParser = EgatherManager.Egather;

                // If GUR Debugger is Enabled
                if (gur.em.DebugEnable.Equals("YES")
                    && gur.gD != null)
                {
                    //Create the rules output file
                    gur.gD.Start(Path.Combine(update.LocalPath, update.FileName));
                }

                return gur;
            }
            catch (Exception e)
            {
				logger.Logger.Log(Level.SEVERE, "There was a problem creating the GUR2 object");
				// Only the message is carried over; the original exception type and stack trace
				// are not kept.
				throw new GurException(e.Message);
            }
        }

        /// <summary>
        /// bFullEgather chooses between the full and the medium system data.
        /// </summary>
        public static GUR2 CreateGur(Update update, bool bFullEgather)
        {
            var gur = new GUR2();
            
            try
            {
                gur.currentUpdate = update;
                gur.package = update.Package;

                if (bFullEgather)
                {
                    // Full data is required here; a null value fails through the parser setter.
                    gur.EGatherParser = EgatherManager.Egather;
                }
                else if (EgatherManager.EgatherMedium != null)
                {
                    // When the medium data is null, the parser is left unset rather than falling
                    // back to the full data.
                    gur.EGatherParser = EgatherManager.EgatherMedium;
                }

                // If GUR Debugger is Enabled
                if (gur.em.DebugEnable.Equals("YES"))
                {
                    //Create the rules output file
                    gur.gD.Start(Path.Combine(update.LocalPath, update.FileName));
                }

                return gur;
            }
            catch (Exception e)
            {
				logger.Logger.Log(Level.SEVERE, "There was a problem creating the GUR2 object");
				throw new GurException(e.Message);
            }
        }
        #endregion Static Methods
    }
}
