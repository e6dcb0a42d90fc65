/*
 * Adjusts the Newtonsoft.Json property lists so that mail-message objects can be serialized.
 * ServicePoint.Address is dropped, and the stream timeout properties are dropped for memory and
 * file streams, since the base Stream getters throw when timeouts are unsupported. On credential
 * types, password properties are hidden, and user properties too when the cloud mail setting is
 * on.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Net;
using System.Net.NetworkInformation;
using Telerik.Web.UI;

namespace AlriDor.Email
{
    public class TMailMessageContractResolver : DefaultContractResolver
    {
        protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            var jsonProperties = base.CreateProperties(type, memberSerialization);

            if (type.Name == "ServicePoint")
            {
                // ToList copies only the list, not the JsonProperty objects. Setting Ignored on
                // the found property therefore changes the collection that is returned.
                jsonProperties.ToList().Find(p => p.PropertyName == "Address").Ignored = true;
            }

            if (type.Name == "MemoryStream")
            {
                jsonProperties.ToList().Find(p => p.PropertyName == "ReadTimeout").Ignored = true;
                jsonProperties.ToList().Find(p => p.PropertyName == "WriteTimeout").Ignored = true;
            }

            if (type.Name == "FileStream")
            {
                jsonProperties.ToList().Find(p => p.PropertyName == "ReadTimeout").Ignored = true;
                jsonProperties.ToList().Find(p => p.PropertyName == "WriteTimeout").Ignored = true;
            }

            if (type.Name.Contains("Credential"))
            {
                jsonProperties.ToList().FindAll(p => p.PropertyName.Contains("Password")).ForEach(x => x.Ignored = true);
                if (TMailClientConfig.UseCloud)
                {
                    jsonProperties.ToList().FindAll(p => p.PropertyName.Contains("User")).ForEach(x => x.Ignored = true);
                }
            }

            return jsonProperties;
        }
    }
}
