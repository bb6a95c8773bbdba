/*
 * Decides which updates end up in the install and defer lists by checking license acceptance and
 * pulling in corequisite updates. Each update is wrapped in a Coreq named by package name plus
 * version. A hashtable maps each name to its position in the full list, and that position indexes
 * the full list, the Coreq wrappers and the license flags. ProcessUpdates runs the steps in a
 * fixed order: filter the install list by license, add its corequisites, do the same for the
 * deferred list, turn the Coreq lists back into Update arrays, then insert the offer package.
 * InstallDetails and DeferDetails are filled only by ProcessUpdates.
 */
using System;
using System.Collections;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Util.Log;
using Tvsukernel.FlowScreens;
using Telrevex.XmlPackageProcessor;

namespace Tvsukernel.Logic {
	internal class LicenseHandling {
		private GUIController controller;
	    private Update[] installdetails, deferdetails, alldetails;
		private ArrayList installupdateslist, deferupdateslist, allupdateslist;
		/// <summary>
		/// Maps name+version to the position in alldetails, stored as a string. Every install,
		/// deferred and corequisite name must be present, because a missing key yields null and
		/// int.Parse throws.
		/// </summary>
		private Hashtable index;
		/// <summary>
		/// Per position in alldetails: whether the license was already shown and what the answer
		/// was, so each license is asked at most once.
		/// </summary>
		private bool[] askedlicense, acceptedlicense;
		private TvsuLogger logger = TvsuLogger.Instance;

		public LicenseHandling(Update[] installdetails, Update[] deferdetails, Update[] alldetails, GUIController c) {
			controller = c;
			/* index: Here I'll put all names found on alldetails */
			index = new Hashtable();
			/* Generate the lists */
			installupdateslist = GetList(installdetails, false);
			if (deferdetails == null) {
				deferdetails = new Update[0];
			}
			deferupdateslist = GetList(deferdetails, false);
			// Only the full list builds the index; Hashtable.Add throws if two updates share a
			// name and version.
			allupdateslist = GetList(alldetails, true);
			/* Save the originals in case we need them*/
			this.alldetails = alldetails;
			/* Set a flag to avior repeated questions */
			this.askedlicense = new bool[alldetails.Length];
			for (int i = 0; i < alldetails.Length; i++) {
				askedlicense[i] = false;
			}
			this.acceptedlicense = new bool[alldetails.Length];
			for (int i = 0; i < alldetails.Length; i++) {
				acceptedlicense[i] = false;
			}
		}

		public Update[] InstallDetails {
			get { return installdetails; }
		}

		public Update[] DeferDetails {
			get{ return deferdetails; }
		}

		/**
		 * flag: false -> no index needed; true -> index needed
		 */
		private ArrayList GetList(Update[] details, bool makeindex) {
			var list = new ArrayList();
			for (int i = 0; i < details.Length; i++) {
				var name = details[i].Package.Name + details[i].Package.Version;
				if (details[i].Detector != null) {
					// Nested Coreqs get a null list of their own, so later steps reach a
					// corequisite's own corequisites through the index into allupdateslist.
					list.Add(new Coreq(details[i], GetCorreqList(details[i].Detector.CoreqUpdates)));
				} else {
					list.Add(new Coreq(details[i], GetCorreqList(null)));
				}
				if (makeindex) {
					logger.Info("Add key to Hashtable. Key: " + name + ", value: " + i);
					index.Add(name, i + "");
				}
			}
			return list;
		}

		private Coreq[] GetCorreqList(Update[] list) {
			if (list != null) {
				var correqs = new Coreq[list.Length];
				for (int i = 0; i < list.Length; i++) {
					correqs[i] = new Coreq(list[i], null);
				}
				return correqs;
			} else {
				return new Coreq[0];
			}
		}

		/// <summary>
		/// Order matters here. Corequisites pulled into the install list in the second step are
		/// removed from the deferred list before that list is filtered and extended. GenerateArrays
		/// must run before AddOfferPackage, which rebuilds installdetails.
		/// </summary>
		public void ProcessUpdates() {
			ShowLicenses();
			AddCorequiredUpdates();
			ShowLicensesForDeferred();
			AddCorequiredUpdatesForDeferred();
			GenerateArrays();
			AddOfferPackage();
		}

	    private void AddOfferPackage() {
	        if (EnvironmentManager.OfferPackage != null) {
	            // A declined offer is recorded once in the comma-separated declined list and is
	            // not inserted.
	            if (EvritraOffer.BDeclined) {
	                string declinedkey = EnvironmentManager.OfferPackage.Id + ",";
	                if (!EnvironmentManager.Instance.DeclinedOffer.Contains(declinedkey)) {
	                    EnvironmentManager.Instance.DeclinedOffer += declinedkey;
	                    return;
	                }
	            } else if (EvritraOffer.IsTryForFree()) {
	                bool foundreboot = false;
	                // Makes room for every install entry plus the offer, which goes just before
	                // the first update needing a reboot or shutdown, or at the end if none does.
	                // For example, [A, B(reboot), C] becomes [A, offer, B, C].
	                Update[] updatearray = new Update[installupdateslist.Count + 1];
	                for (int i = 0; i < installdetails.Length; i++) {
	                    if (installdetails[i].Package.Reboot.Type == RebootType.REBOOT
	                        || installdetails[i].Package.Reboot.Type == RebootType.SHUTDOWN) {
	                        // If the offer is first in the install list, set it 1 position upper
	                        if (!foundreboot) {
	                            foundreboot = true;
	                            updatearray[i] = EnvironmentManager.OfferPackage;
	                        }
	                        updatearray[i + 1] = installdetails[i];
	                    } else {
	                        if (foundreboot) {
	                            updatearray[i + 1] = installdetails[i];
	                        } else {
	                            updatearray[i] = installdetails[i];
	                        }
	                    }
	                }
	                
	                // No more indexes = Software is OSD (Only Software Distribution)
	                if (!foundreboot) {
	                    updatearray[updatearray.Length - 1] = EnvironmentManager.OfferPackage;
	                }

	                installdetails = updatearray;
	            }
	        }
	    }

	    /**
		 * Transforms list in the arrays
		 */
	    private void GenerateArrays() {
			installdetails = new Update[installupdateslist.Count];
			for (int i = 0; i < installdetails.Length; i++) {
				var current = (Coreq)installupdateslist[i];
				// Each surviving name is looked up in the index, so the arrays hold the original
				// Update objects from alldetails, in list order.
				var index = int.Parse((string)this.index[current.Name]);
				installdetails[i] = alldetails[index];
			}
			deferdetails = new Update[deferupdateslist.Count];
			for (int i = 0; i < deferdetails.Length; i++) {
				var current = (Coreq)deferupdateslist[i];
				var index = int.Parse((string)this.index[current.Name]);
				deferdetails[i] = alldetails[index];
			}
		}

		private void ShowLicensesForDeferred() {
			int i = 0;
			/* Avoid null pointer exception */
			Coreq current;
			while (i < deferupdateslist.Count) {
				current = (Coreq)deferupdateslist[i];
				// Entries whose own license or any corequisite license is refused are removed; i
				// advances only when an entry stays, so a removal does not skip the next entry.
				if (ConditionSatisfied(current)) {
					i++;
				} else {
					deferupdateslist.RemoveAt(i);
				}
			}
		}

		private void AddCorequiredUpdatesForDeferred() {
			// Count is re-read on each pass, so corequisites appended during the loop are
			// processed too.
			for(int i = 0; i < deferupdateslist.Count; i++) {
				Coreq current = null;
				current = (Coreq)deferupdateslist[i];
				AddCorequiredUpdatesForDeferred(current);
			}
		}

		private void AddCorequiredUpdatesForDeferred(Coreq current) {
			// Updates with COREQ status are not added themselves, but their own corequisites are
			// still walked.
			if (current.Status != UpdateStatus.COREQ) {
				AddCoreqForDeferred(current);
			}
			var index = int.Parse((string)this.index[current.Name]);
			// The full entry's list is used because nested Coreqs carry no list of their own.
			var correqlist = ((Coreq)allupdateslist[index]).CoreqList;
			if (correqlist.Length != 0) {
				for (int i = 0; i < correqlist.Length; i++) {
					AddCorequiredUpdatesForDeferred(correqlist[i]);
				}
			}
		}

		private void AddCoreqForDeferred(Coreq current) {
			var found = false;
			// A corequisite already headed for install, or already deferred, is not added again.
			var maxapp = installupdateslist.Count;
			var j = 0;
			while (!found && j < maxapp) {
				if (((Coreq)installupdateslist[j]).Name.Equals(current.Name)) {
					found = true;
				} else {
					j++;
				}
			}
			if (!found) {
				maxapp = deferupdateslist.Count;
				j = 0;
				while (!found && j < maxapp) {
					if (((Coreq)deferupdateslist[j]).Name.Equals(current.Name)) {
						found = true;
					} else {
						j++;
					}
				}
				if (!found) {
					deferupdateslist.Add(current);
				}
			}
		}

		private void ShowLicenses() {
			int i = 0;
			/* Avoid the null pointer exception */
			Coreq current;
			while (i < installupdateslist.Count) {
				current = (Coreq)installupdateslist[i];
				if (ConditionSatisfied(current)) {
					i++;
				} else {
					installupdateslist.RemoveAt(i);
				}
			}
		}

		
		private void AddCorequiredUpdates() {
			Coreq current;
			for (int i = 0; i < installupdateslist.Count; i++) {
				current = (Coreq)installupdateslist[i];
				AddCorequiredUpdates(current);
			}
		}

		private void AddCorequiredUpdates(Coreq current) {
			AddCoreq(current);
			var index = int.Parse((string)this.index[current.Name]);
			var correqlist = ((Coreq)allupdateslist[index]).CoreqList;
			if (correqlist.Length != 0) {
				for (int i = 0; i < correqlist.Length; i++) {
					AddCorequiredUpdates(correqlist[i]);
				}
			}
		}

		private void AddCoreq(Coreq current) {
			var maxapp = installupdateslist.Count;
			var j = 0;
			var found = false;
			while (!found && j < maxapp) {
				if (((Coreq)installupdateslist[j]).Name.Equals(current.Name)) {
					found = true;
				} else {
					j++;
				}
			}
			if (!found) {
				installupdateslist.Add(current);
				// Moving an update into the install list takes it out of the deferred list, so no
				// update sits in both.
				DeleteUpdateFromDeferredList(current);
			}
		}

		
		private void DeleteUpdateFromDeferredList(Coreq current) {
			var maxdef = deferupdateslist.Count;
			var j = 0;
			var found = false;
			while (!found && j < maxdef) {
				if (((Coreq)deferupdateslist[j]).Name.Equals(current.Name)) {
					found = true;
				} else {
					j++;
				}
			}
			if (found) {
				deferupdateslist.RemoveAt(j);
			}
		}

		/**
		 * returns true if the conditions are satisfied, false if not.
		 */
		private bool ConditionSatisfied(Coreq current) {
			bool ret;
			// An update passes only if every corequisite passes first, checked recursively through
			// the full entries, and then its own license is accepted; the loop stops at the first
			// refusal, so later licenses are not asked.
			if (current.CoreqList.Length == 0) {
				ret = DisplayPackageLicense(current);
			} else {
				var correqs = current.CoreqList;
				var test = true;
				for(int i = 0; test && i < correqs.Length ; i++) {
					if (!ConditionSatisfied((Coreq)allupdateslist[int.Parse((string)index[correqs[i].Name])])) {
						test = false;
					}
				}
				if (test) {
					ret = DisplayPackageLicense(current);
				} else {
					ret = false;
				}
			}
			return ret;
		}

		private bool DisplayPackageLicense(Coreq current) {
			var ret = false;
			// Updates from local or expanded repositories skip the license question when
			// IgnoreLocalLicense matches YES.
			if (current.RepositoryType == RepositoryTypes.LOCAL
			    || current.RepositoryType == RepositoryTypes.EXPANDED) {
				// Case of ignoring the license acceptance when installing
				// from a local media (only reason attached was CD)
				if (Telrevex.Util.StringUtilities.Compare(EnvironmentManager.Instance.IgnoreLocalLicense, "YES", true)) {
					return true;
				}
			}
			var index = int.Parse((string)this.index[current.Name]);
			// COREQ-status updates pass without a prompt. Updates with a license are asked once
			// through the controller, and the stored answer is reused afterwards. Updates without
			// a license pass.
			if (alldetails[index].Status.Equals(UpdateStatus.COREQ)) {
				ret = true;
			} else if (alldetails[index].LicenseAvailable) {
				if (!askedlicense[index]) {
					ret = controller.AskForLicenseAgreement(alldetails[index]);
					acceptedlicense[index] = ret;
					askedlicense[index] = true;
				} else {
					ret = acceptedlicense[index];
				}
			} else {
				ret = true;
			}
			return ret;
		}
	}

	/// <summary>
	/// Wraps an Update with its corequisite wrappers. Entries built by GetList have a list,
	/// possibly empty, while nested corequisite entries have null.
	/// </summary>
	internal class Coreq {
		private Update update;
		private Coreq[] coreqlist;
	    
		public Coreq(Update up, Coreq[] list) {
			update = up;
			coreqlist = list;
		}

		/// <summary>
		/// Identity used for index lookups and duplicate checks; for example, package Foo version
		/// 1.2 gives Foo1.2.
		/// </summary>
		public string Name {
			get { return update.Package.Name + update.Package.Version; }
		}

		public UpdateStatus Status {
			get { return update.Status; }
		}

	    public RepositoryTypes RepositoryType {
	        get { return update.RepositoryType; }
	    }
	    
		public Coreq[] CoreqList {
			get { return coreqlist; }
		}
	}
}
