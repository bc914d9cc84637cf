// Stand-in for SharePoint Server: sites, webs, users, the request context and features, held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint {
    public abstract class SPSecurableObject { }

    public class SPSite : IDisposable {
        static readonly List<SPSite> Sites = new List<SPSite>();

        public SPSite(string requestUrl) {
            lock (Sites) {
                SPSite site = Sites.FirstOrDefault(s => s.RootWeb.Url == requestUrl);
                if (site == null) {
                    ID = Guid.NewGuid();
                    RootWeb = new SPWeb(requestUrl);
                    Sites.Add(this);
                } else {
                    ID = site.ID;
                    RootWeb = site.RootWeb;
                }
            }
        }

        public SPSite(Guid id) {
            lock (Sites) {
                RootWeb = Sites.Single(s => s.ID == id).RootWeb;
                ID = id;
            }
        }

        public Guid ID { get; private set; }
        public SPWeb RootWeb { get; private set; }

        public SPWeb OpenWeb(Guid gWebId) {
            if (gWebId != RootWeb.ID) throw new ArgumentException("No web with id " + gWebId);
            return RootWeb;
        }

        public void Dispose() { }
    }

    public class SPWeb : SPSecurableObject, IDisposable {
        internal SPWeb(string url) {
            Url = url;
            Lists = new SPListCollection(this);
        }

        public Guid ID { get; } = Guid.NewGuid();
        public string Url { get; }
        public SPListCollection Lists { get; }
        public SPFieldCollection Fields { get; } = new SPFieldCollection();
        public SPFieldCollection AvailableFields { get { return Fields; } }
        /// <summary>
        /// In this stub, this is always Environment.UserName, unlike SharePoint, which gives the
        /// signed-in user.
        /// </summary>
        public SPUser CurrentUser { get { return new SPUser { Name = Environment.UserName }; } }

        public void Dispose() { }
    }

    public class SPUser {
        public string Name { get; internal set; }
    }

    public class SPContext {
        /// <summary>
        /// Settable in this stub, unlike SharePoint, where Current is read-only and comes from the
        /// HTTP request.
        /// </summary>
        public static SPContext Current { get; set; }
        public SPSite Site { get; set; }
        public SPWeb Web { get; set; }
    }

    public abstract class SPFeatureReceiver {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
    }

    public class SPFeatureReceiverProperties {
        public SPFeature Feature { get; set; }
    }

    public class SPFeature {
        public object Parent { get; set; }
    }
}
