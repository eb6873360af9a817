/*
 * Records dependency links between updates as three lists of Guids: what an update requires, what
 * requires it, and its roots. The parameterless constructor leaves all three null, so readers must
 * handle null as well as empty lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    [DataContract(Name = "UpdateDependency")]
    [Serializable]
    public class UpdateDependency
    {
        [DataMember(Name = "Requires", IsRequired = false)]
        public List<Guid> Requires { get; protected set; }

        [DataMember(Name = "RequiredBy", IsRequired = false)]
        public List<Guid> RequiredBy { get; protected set; }

        [DataMember(Name = "Roots", IsRequired = false)]
        public List<Guid> Roots { get; protected set; }

        public UpdateDependency() { }

        public UpdateDependency(List<Guid> requires, List<Guid> requiredBy, List<Guid> roots)
        {
            Requires = requires;
            RequiredBy = requiredBy;
            Roots = roots;
        }
    }
}
