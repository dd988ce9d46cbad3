/*
 * Holds one pay-as-you-go claim record (id, name, a quantity counted in minutes, sku) that is
 * built from JSON through Parse and written back as compact JSON by ToString. Equality and hashing
 * look only at Id and Quantity. ToMakeClaimString builds a separate request body from its
 * arguments and the current UTC time, not from the claim's own fields.
 */
using System;
using System.Net.Http;
using Android.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TMM
{
    public class PaygClaim
    {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public int Quantity { get; set; }

        /// <summary>
        /// Integer division truncates, so a Quantity of 150 gives 2, not 2.5.
        /// </summary>
        public int QuantityAsHours
        {
            get { return Quantity / 60; }
        }

        public string QuantityString { 
            // A Quantity of 150 renders as "2h 30min".
            get { return string.Format("{0}h {1}min", Quantity / 60, Quantity % 60); }
        }

        public string Sku { get; set; }

        public override string ToString()
        {
            var result = new JObject();
            result.Add("name", Name);
            result.Add("id", Id);
            result.Add("quantity", Quantity);
            result.Add("sku", Sku);

            return result.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Name and Sku are ignored, so claims with the same Id and Quantity compare equal;
        /// GetHashCode sums those same two fields to keep hashes consistent with this.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var other = obj as PaygClaim;
            if (other != null)
                return Id.Equals(other.Id) && Quantity.Equals(other.Quantity);

            return false;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() + Quantity.GetHashCode();
        }

        /// <summary>
        /// The window runs from now to one hour later in UTC, each written in sortable "s" format
        /// with a literal "Z" appended.
        /// </summary>
        public string ToMakeClaimString(int quantity, string reference)
        {
            var now = DateTime.UtcNow;
            var start = now.ToString("s") + "Z";
            var end = (now + TimeSpan.FromMinutes(60)).ToString("s") + "Z";

            var result = new JObject();
            result.Add("start", start);
            result.Add("end", end);
            result.Add("quantity", quantity);
            result.Add("reference", reference);

            return result.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static PaygClaim Parse(string value)
        {
            return Parse(JObject.Parse(value));
        }

        public static PaygClaim Parse(JToken json)
        {
            return new PaygClaim {
                Id = json.Value<int>("id"),
                Name = json.Value<string>("name"),
                Quantity = json.Value<int>("quantity"),
                Sku = json.Value<string>("sku")
            };
        }
    }
}
