/*
 * Holds a certificate header license as an XML-serializable record with school data, the header
 * image as bytes and many feature flags. Three signature strings join chosen fields with
 * semicolons and append a SHA-1 hash of the header bytes. ComputeSignature signs all three with a
 * private key through LicenseHelper. IsValid checks only one of them against the embedded public
 * key: SignaturEx2 for free-trial licenses and SignaturEx otherwise. Image gives a lazily decoded
 * view of the header bytes, cached until the bytes change.
 */
using System;
using System.Security.Cryptography;
using PriraRen.Server;
using PriraRen.Server.License;
using System.Drawing;
using System.Xml.Serialization;
using System.Collections.Generic;
namespace PriraRen.Server.License
{
    [XmlRoot("ZeugniskopfLizenz")]
    public class XmlZeugniskopflizenz
    {
        /// <summary>
        /// RSA public key in .NET's XML key format; IsValid passes the same key text inline.
        /// </summary>
        private const string PUB_KEY = "<RSAKeyValue><Modulus>wqUFb7z5rhwJp54neSYfdu0MDLyjqWldtLkgpcQMONsSvAhYpgQ5jEYNuV8sKKrLN26C6UowkNroEb7dRDuWOeO7oyyMT7CQ4VxwZ04t4U2VD9p6yO5i1tX/6QXgKsUDY5aH6er2VfC7x+ABkN7IB1zpcrIN8ZWp9jIDqiwweYc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Backing field shared by Halbjahr and HalbjahrValue.
        /// </summary>
        private SemesterType halbjahr;

        private byte[] zeugniskopf;

        private Zeugniskopflizenztyp type;

        private readonly List<XmlStyleDefinition> styles = new List<XmlStyleDefinition>();

        private bool isKostenlosTesten;

        private int schuljahrKostenlosTesten;

        /// <summary>
        /// Cache of the decoded header bytes. Setting Zeugniskopf resets it, and the Image getter
        /// fills it.
        /// </summary>
        private Image image;
        [XmlElement("Schuljahr")]
        public int Schuljahr { get; set; }
        /// <summary>
        /// Excluded from XML, so the semester is written only through HalbjahrValue as an integer.
        /// </summary>
        [XmlIgnore]
        public SemesterType Halbjahr
        {
            get
            {
                return this.halbjahr;
            }
            set
            {
                this.halbjahr = value;
            }
        }

        [XmlElement("Halbjahr")]
        public int HalbjahrValue
        {
            get
            {
                return (int)this.halbjahr;
            }
            set
            {
                // An enum cast does not validate, so an integer with no matching SemesterType
                // member is stored as it is.
                this.halbjahr = (SemesterType)value;
            }
        }
        [XmlElement("Schulname")]
        public string Schulname { get; set; }
        [XmlElement("Schulort")]
        public string Schulort { get; set; }
        [XmlElement("Schuladresse")]
        public string Schuladresse { get; set; }

        [XmlElement("Zeugniskopf")]
        public byte[] Zeugniskopf
        {
            get
            {
                return this.zeugniskopf;
            }
            set
            {
                this.zeugniskopf = value;
                // Clearing the cache makes the next Image read decode the new bytes.
                this.image = null;
            }
        }

        [XmlElement("Type")]
        public Zeugniskopflizenztyp Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Get-only, so on deserialization XmlSerializer adds Style items to the existing list.
        /// </summary>
        [XmlArray("Styles")]
        [XmlArrayItem("Style", typeof(XmlStyleDefinition))]
        public List<XmlStyleDefinition> Styles
        {
            get
            {
                return this.styles;
            }
        }

        [XmlElement("HasKeineTeilkompetenzen")]
        public bool HasKeineTeilkompetenzen { get; set; }

        [XmlElement("IsBilingual")]
        public bool IsBilingual { get; set; }

        [XmlElement("SLSprachfoerderschule")]
        public bool IsSLSprachfoerderschule { get; set; }

        [XmlElement("SLSchuleingangsphaseVerbal")]
        public bool SLSchuleingangsphaseVerbal { get; set; }

        [XmlElement("VersteckeTextRahmen")]
        public bool VersteckeTextRahmen { get; set; }

        /// <summary>
        /// Selects which signature IsValid checks.
        /// </summary>
        [XmlElement("IsKostenlosTesten")]
        public bool IsKostenlosTesten
        {
            get
            {
                return this.isKostenlosTesten;
            }
            set
            {
                this.isKostenlosTesten = value;
            }
        }

        /// <summary>
        /// Part of the SignaturEx2 input, so changing it after signing makes a trial license fail
        /// IsValid.
        /// </summary>
        [XmlElement("SchuljahrKostenlosTesten")]
        public int SchuljahrKostenlosTesten
        {
            get
            {
                return this.schuljahrKostenlosTesten;
            }
            set
            {
                this.schuljahrKostenlosTesten = value;
            }
        }

        [XmlElement("IsBlocksatz")]
        public bool IsBlocksatz { get; set; }


        [XmlIgnore]
        public Image Image
        {
            get
            {
                // The bytes are decoded only when no image is cached and bytes exist.
                if ((this.image == null) && (this.zeugniskopf != null))
                {
                    this.image = LicenseHelper.Array2Image(this.zeugniskopf);
                }
                // When the bytes are null, null is returned even if an image is still cached.
                if (this.zeugniskopf != null)
                {
                    return this.image;
                }
                return null;
            }
            set
            {
                // The comparison is by reference, so assigning the cached instance again does
                // nothing; any other value is re-encoded into Zeugniskopf and cached.
                if (value != this.image)
                {
                    this.zeugniskopf = LicenseHelper.Image2Array(value);
                    this.image = value;
                }
            }
        }

        [XmlElement("Signatur")]
        public string Signatur { get; set; }
        [XmlElement("SignaturEx")]
        public string SignaturEx { get; set; }
        [XmlElement("SignaturEx2")]
        public string SignaturEx2 { get; set; }


        [XmlElement("Rahmen")]
        public bool Rahmen { get; set; }

        [XmlElement("SuppressBackgroundNote")]
        public bool SuppressBackgroundNote { get; set; }

        [XmlElement("NoteInZiffern")]
        public bool NoteInZiffern { get; set; }

        [XmlElement("BWA4")]
        public bool IsBWA4 { get; set; }

        [XmlElement("CloudDeactivated")]
        public bool IsCloudDeactivated { get; set; }

        [XmlElement("HE4JNotenAusgeschrieben")]
        public bool IsHE4JNotenAusgeschrieben { get; set; }
        private string GetSignatureString()
        {
            SHA1CryptoServiceProvider sHA1CryptoServiceProvider = new();
            // Produces "type;Schulort;hash", where the hash is hyphen-separated hex from
            // BitConverter. ComputeHash throws when zeugniskopf is null, so all three signature
            // strings require header bytes.
            return this.type.ToString() + ";" + this.Schulort + ";" + BitConverter.ToString(sHA1CryptoServiceProvider.ComputeHash(this.zeugniskopf));
        }

        private string GetSignatureExString()
        {
            SHA1CryptoServiceProvider sHA1CryptoServiceProvider = new();
            // A null IsFZ2011 formats as an empty string. For example, Lite, true and a school
            // town of Ort give "Lite;True;Ort;" followed by the hash.
            return string.Format("{0};{1};{2};{3}", this.type, this.IsFZ2011, this.Schulort, BitConverter.ToString(sHA1CryptoServiceProvider.ComputeHash(this.zeugniskopf)));
        }

        private string GetSignatureEx2String()
        {
            SHA1CryptoServiceProvider sHA1CryptoServiceProvider = new();
            // Same fields as the Ex string, plus a fixed 0 and the trial school year as the fifth
            // and sixth parts.
            return string.Format("{0};{1};{2};{3};{4};{5}", this.type, this.IsFZ2011, this.Schulort, BitConverter.ToString(sHA1CryptoServiceProvider.ComputeHash(this.zeugniskopf)), 0, this.schuljahrKostenlosTesten);
        }

        /// <summary>
        /// All three signatures are recomputed together, so call this only after every field they
        /// cover is final.
        /// </summary>
        public void ComputeSignature(string privKey)
        {
            this.Signatur = LicenseHelper.ComputeSignature(this.GetSignatureString(), privKey);
            this.SignaturEx = LicenseHelper.ComputeSignature(this.GetSignatureExString(), privKey);
            this.SignaturEx2 = LicenseHelper.ComputeSignature(this.GetSignatureEx2String(), privKey);
        }

        public bool IsValid()
        {
            if (this.isKostenlosTesten)
            {
                // Trial licenses are verified only through SignaturEx2.
                return LicenseHelper.IsSignatureValid(this.GetSignatureEx2String(), this.SignaturEx2, "<RSAKeyValue><Modulus>wqUFb7z5rhwJp54neSYfdu0MDLyjqWldtLkgpcQMONsSvAhYpgQ5jEYNuV8sKKrLN26C6UowkNroEb7dRDuWOeO7oyyMT7CQ4VxwZ04t4U2VD9p6yO5i1tX/6QXgKsUDY5aH6er2VfC7x+ABkN7IB1zpcrIN8ZWp9jIDqiwweYc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
            }
            // Non-trial licenses are verified only through SignaturEx; Signatur is never checked
            // here.
            return LicenseHelper.IsSignatureValid(this.GetSignatureExString(), this.SignaturEx, "<RSAKeyValue><Modulus>wqUFb7z5rhwJp54neSYfdu0MDLyjqWldtLkgpcQMONsSvAhYpgQ5jEYNuV8sKKrLN26C6UowkNroEb7dRDuWOeO7oyyMT7CQ4VxwZ04t4U2VD9p6yO5i1tX/6QXgKsUDY5aH6er2VfC7x+ABkN7IB1zpcrIN8ZWp9jIDqiwweYc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>" );
        }

        public override string ToString()
        {
            // Schuljahr N gives "ab N/N+1" followed by the SemesterType name.
            return string.Format("ab {0}/{1} {2}", this.Schuljahr, this.Schuljahr+ 1, this.halbjahr);
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances.
        /// </summary>
        public XmlZeugniskopflizenz()
        {
        }

        /// <summary>
        /// It has no XmlElement attribute, so XmlSerializer writes it under its own name. It feeds
        /// the Ex and Ex2 signature strings.
        /// </summary>
        public bool? IsFZ2011 { get; set; }

        /// <summary>
        /// Read-only and derived from Type, so XmlSerializer does not write it.
        /// </summary>
        public bool IsLite
        { get { return Type == Zeugniskopflizenztyp.Lite; } }
    }
}
