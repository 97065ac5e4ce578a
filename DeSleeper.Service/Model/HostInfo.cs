/*
 * Holds one host's current address, subnet and MAC address, with hand-written XML round-tripping
 * and value equality so it can be stored in and compared within the host cache. ReadXml and
 * WriteXml must agree on element names and order.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DeSleeper.Service.Model
{
    public class HostInfo : IXmlSerializable, IEquatable<HostInfo>
    {
        public IPAddress Current { get; set; }

        public IPAddress Subnet { get; set; }

        public PhysicalAddress MacAddress { get; set; }

        #region IXmlSerializable

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Consumes the wrapping element, then reads Current, Subnet and MacAddress in exactly that
        /// order; an element out of order or missing makes ReadElementString throw.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            reader.ReadStartElement();

            Current = IPAddress.Parse(reader.ReadElementString("Current"));
            Subnet = IPAddress.Parse(reader.ReadElementString("Subnet"));
            MacAddress = PhysicalAddress.Parse(reader.ReadElementString("MacAddress"));
            
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the three child elements. The caller writes the wrapping element, which
        /// ReadXml then skips with ReadStartElement.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Current", Current.ToString());
            writer.WriteElementString("Subnet", Subnet.ToString());
            writer.WriteElementString("MacAddress", MacAddress.ToString());
        }

        #endregion

        #region IEquatable<HostInfo>

        public bool Equals(HostInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.Current, Current) && Equals(other.Subnet, Subnet) && Equals(other.MacAddress, MacAddress);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means a derived type never equals a HostInfo.
            if (obj.GetType() != typeof (HostInfo)) return false;
            return Equals((HostInfo) obj);
        }

        /// <summary>
        /// Mixes the three field hashes with the multiplier 397, with a null field contributing 0,
        /// so equal hosts hash equally. Unchecked lets the multiply wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (Current != null ? Current.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Subnet != null ? Subnet.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (MacAddress != null ? MacAddress.GetHashCode() : 0);
                return hashCode;
            }
        }
        #endregion
    }
}
