/*
 * Bundles settings, a public identity and a group list; each property stays null until assigned.
 */
using System.Collections.Generic;

namespace DaldeRen
{
    public class QuatefenIdentityContainer
    {
        public QuatefenSettings quatefenSettings { get; set; }
        public KSecure.PublicIdentity publicIdentity { get; set; }
        public List<GroupInfo> listGroups { get; set; }
    }
}
