/*
 * Reads the signatures embedded in a PDF's AcroForm and summarizes how long they stay valid in a
 * PlatnostInfo. Analyze opens the bytes in Bytes and checks once whether the catalog has a DSS
 * entry. For each signature field it then resolves the value dictionary and pulls out the Contents
 * bytes, sending ETSI.RFC3161 entries to ZpracujDocTimeStamp and all others to ZpracujPodpis. Both
 * helpers parse the CMS with BouncyCastle, find the signer's certificate through SignerSelector,
 * and fold counts and NotAfter dates into the one shared PlatnostInfo. The TSA and LTV flags start
 * true and are only ever cleared, so a single failing signature marks the whole document.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using System;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Tokens;

namespace AlriDor.Dokument
{
#nullable enable
    /// <summary>
    /// Adapts a CMS SignerID to BouncyCastle's certificate selector interface, so a certificate
    /// store can be searched for the certificate that produced a given signature or timestamp.
    /// </summary>
    public class SignerSelector : Org.BouncyCastle.Utilities.Collections.ISelector<X509Certificate>, ICloneable
    {
        /// <summary>
        /// Identifier that Match compares against each candidate certificate.
        /// </summary>
        private readonly SignerID signerId;
        public SignerSelector(SignerID signerId)
        {
            this.signerId = signerId;
        }

        /// <summary>
        /// Builds a new SignerID with the same issuer, serial number and subject key identifier, so
        /// the clone does not share the SignerID instance held by this selector.
        /// </summary>
        public object Clone()
        {
            var id = new SignerID();
            id.Issuer = signerId.Issuer;
            id.SerialNumber = signerId.SerialNumber;
            id.SubjectKeyIdentifier = signerId.SubjectKeyIdentifier;
            return new SignerSelector(id);
        }

        /// <summary>
        /// Delegates to SignerID.Match; callers use it through EnumerateMatches and take the first
        /// hit as the signer's certificate.
        /// </summary>
        public bool Match(X509Certificate cert)
        {
            return signerId.Match(cert);
        }
    }

    public class PdfAnalyzer
    {
        /// <summary>
        /// Raw PDF content read by Analyze; it must be set before Analyze is called.
        /// </summary>
        public byte[]? Bytes { get; set; }

        /// <summary>
        /// Builds a fresh PlatnostInfo on each call, using only signature fields whose value
        /// dictionary has both SubFilter and Contents; fields missing either are skipped without
        /// being counted.
        /// </summary>
        public PlatnostInfo Analyze()
        {
            var info = new PlatnostInfo();

            using (PdfDocument document = PdfDocument.Open(Bytes))
            {
                // A PDF without an AcroForm returns here with the PlatnostInfo defaults, before
                // the zero-signature reset at the end, so the counts stay zero and both
                // all-signatures flags stay true.
                if (!document.TryGetForm(out var form))
                {
                    return info;
                }

                // Zkontrolujeme, zda PDF obsahuje formulář DSS (Document Security Store), který je vyžadovaný pro LTV podpisy (Long Term Validation).
                // Bez formuláře DSS nelze zajistit dostatečnou dlouhodobou platnost podpisu, proto nastavíme VsechnyPodpisyJsouLTV = false.
                var catalog = document.Structure?.Catalog?.CatalogDictionary;
                // DSS presence is checked once for the whole document and passed to every
                // signature, because it relaxes the LTV rule for signatures that lack their own
                // revocation data.
                bool hasDss = catalog is not null && catalog.Data.ContainsKey(NameToken.Create("DSS"));

                // Fields of other types are ignored, and fields without a V entry are unsigned and
                // skipped.
                foreach (var signatureField in form.Fields.OfType<UglyToad.PdfPig.AcroForms.Fields.AcroSignatureField>().ToList())
                {
                    if (signatureField.Dictionary.TryGet(NameToken.V, out var vToken))
                    {
                        DictionaryToken? signatureDict = null;
                        // The V entry may be an indirect reference, which is resolved through the
                        // document structure; a reference that points to anything but a dictionary
                        // skips the field.
                        if (vToken is IndirectReferenceToken indirectToken)
                        {
                            var indRef = new UglyToad.PdfPig.Core.IndirectReference(
                                indirectToken.Data.ObjectNumber,
                                indirectToken.Data.Generation);
                            var obj = document.Structure.GetObject(indRef);
                            if (obj.Data is not DictionaryToken dict)
                            {
                                continue;
                            }

                            signatureDict = dict;
                        }
                        else
                        {
                            // An inline value that is not a dictionary leaves signatureDict null,
                            // so the check below skips the field.
                            signatureDict = vToken as DictionaryToken;
                        }

                        if (signatureDict is not null &&
                            signatureDict.TryGet(NameToken.SubFilter, out var subFilterToken) &&
                            signatureDict.TryGet(NameToken.Contents, out var contentsToken))
                        {
                            // Extrahujeme binární obsah z tokenu - může být HexToken (standardní hex formát), 
                            // StringToken (textový formát) nebo StreamToken (komprimovaný/streamovaný obsah)
              
                            byte[]? data = null;
                            if (contentsToken is HexToken hex)
                            {
                                data = hex.Bytes.ToArray();
                            }
                            else if (contentsToken is StringToken str)
                            {
                                // A literal string is re-encoded as ASCII to get the byte array.
                                data = System.Text.Encoding.ASCII.GetBytes(str.Data);
                            }
                            else if (contentsToken is StreamToken st)
                            {
                                data = st.Data.ToArray();
                            }

                            if (data is not null)
                            {
                                // Decoding throws when the bytes are not a CMS SignedData
                                // structure, and nothing in Analyze catches it, so such content
                                // ends the whole call with an exception.
                                var cms = new SignedCms();
                                cms.Decode(data);
                                // Document timestamps are recognized by the text form of the
                                // sub-filter name; every other sub-filter is processed as an
                                // ordinary signature.
                                if (subFilterToken.ToString() == @"/ETSI.RFC3161")
                                {
                                    ZpracujDocTimeStamp(data, info);
                                }
                                else
                                {
                                    ZpracujPodpis(data, info, hasDss);
                                }
                            }
                        }
                    }
                }
            }

            // With no counted signatures, both expiry dates are cleared and both flags set false,
            // so ValidniDo becomes null and the document is not reported as valid, even if
            // document timestamps were seen.
            if (info.PocetPodpisu == 0)
            {
                // pokud nemá podpis, nemá platnost
                info.NejblizsiExpirace = null;
                info.NejpozdejsiDocTimeStamp = null;
                info.VsechnyPodpisyMajiTSA = false;
                info.VsechnyPodpisyJsouLTV = false;
            }

            return info;
        }

        /// <summary>
        /// Counts one document timestamp and keeps the latest NotAfter among the timestamp
        /// authority certificates; for example, certificates ending in 5 and in 7 years leave the
        /// 7-year date.
        /// </summary>
        private void ZpracujDocTimeStamp(byte[] data, PlatnostInfo info)
        {
            // The count rises even when the TSA certificate is not found in the token; in that
            // case the date stays unchanged.
            info.PocetDocTsa++;
            var signedData = new CmsSignedData(data);

            // TimeStampToken expects the SignedData to carry TSTInfo content; other content makes
            // the constructor throw.
            var tsToken = new TimeStampToken(signedData);
            var selectorTS = new SignerSelector(tsToken.SignerID);
            // Only certificates embedded in the token are searched, so tsCert is null when the TSA
            // did not include its own certificate.
            var tsCert = tsToken.GetCertificates().EnumerateMatches(selectorTS).FirstOrDefault();

            if (tsCert is not null)
            {
                var certValidTo = tsCert.NotAfter;
                if (info.NejpozdejsiDocTimeStamp is null || certValidTo > info.NejpozdejsiDocTimeStamp)
                {
                    info.NejpozdejsiDocTimeStamp = certValidTo;
                }
            }
        }

        /// <summary>
        /// Processes one Contents blob, which may hold several SignerInfos. Each signer is counted,
        /// yields its own expiry candidate that feeds the document-wide minimum, and clears the TSA
        /// or LTV flag when it lacks a timestamp or revocation evidence.
        /// </summary>
        private void ZpracujPodpis(byte[] data, PlatnostInfo info, bool hasDss)
        {

            var signedData = new CmsSignedData(data);

            foreach (var signer in signedData.GetSignerInfos().GetSigners())
            {
                info.PocetPodpisu++;
                // Per-signer expiry candidate, reset for each signer so earlier signers do not
                // affect it.
                DateTime? certValidTo = default;
                var selectorSignature = new SignerSelector(signer.SignerID);
                var signatureCert = signedData.GetCertificates().EnumerateMatches(selectorSignature).FirstOrDefault();
                if (signatureCert != null)
                {
                    var certValidTo1 = signatureCert.NotAfter;
                    // certValidTo is always null at this point, so the signing certificate's
                    // NotAfter becomes the starting candidate.
                    if (certValidTo is null || certValidTo1 < certValidTo)
                    {
                        certValidTo = certValidTo1;
                    }
                }

                var signer_unsignedAttributes = signer.UnsignedAttributes;
                // No unsigned attributes means no signature timestamp, so the TSA flag is cleared;
                // the LTV flag is cleared only if the document also has no DSS.
                if (signer_unsignedAttributes is null)
                {
                    info.VsechnyPodpisyMajiTSA = false;

                    if (!hasDss)
                    {
                        // pokud podpis nemá TSA, nemá PDF formulář DSS, není to LTV
                        info.VsechnyPodpisyJsouLTV = false;
                    }
                }
                else
                {

                    // A missing signature-timestamp attribute clears the TSA flag but leaves the
                    // candidate at the signing certificate's expiry.
                    var timestampAttr = signer_unsignedAttributes[PkcsObjectIdentifiers.IdAASignatureTimeStampToken];
                    if (timestampAttr == null)
                    {
                        info.VsechnyPodpisyMajiTSA = false;
                    }
                    else
                    {
                        // Each value is a DER-encoded timestamp token, and a later TSA certificate
                        // NotAfter replaces the candidate. Example: a signing certificate ending
                        // in 1 year with a TSA certificate ending in 8 years gives a candidate of
                        // 8 years.
                        foreach (Asn1Encodable value in timestampAttr.AttrValues)
                        {
                            var signedDataTS = new CmsSignedData(value.GetEncoded());
                            var tsToken = new TimeStampToken(signedDataTS);
                            var selectorTS = new SignerSelector(tsToken.SignerID);
                            var tsCert = tsToken.GetCertificates().EnumerateMatches(selectorTS).FirstOrDefault();
                            if (tsCert is not null)
                            {
                                var certValidTo1 = tsCert.NotAfter;
                                if (certValidTo is null || certValidTo1 > certValidTo)
                                {
                                    certValidTo = certValidTo1;
                                }
                            }
                        }
                    }

                    // LTV - testujeme dle unsigned atributu AdbeRevocationInfoArchival ETSI 319 142-1 V1.2.1:
                    // Archive Revocation Information building block
                    // 6.7.1
                    // (...) Within the CAdES this support is provided by the id-aa-ets-revocationValues attribute
                    // defined in clause 5.3.4.
                    // The id-adbe-revocationInfoArchival OID present indicates that the The AdES-X Long signaturetype defined in ETSI TS 101 733 [i.6] and the AdES-C 
                    // type defined by ISO 19005-3 [i.17] have been used by that particular signature type.
                    // https://stackoverflow.com/questions/46931265/determine-whether-a-pres-is-ltv

                    var ltvAttr = new DerObjectIdentifier("1.2.840.113549.1.9.16.2.24");
                    // The LTV flag is cleared only when the signer lacks the revocation-archive
                    // attribute and the document also has no DSS; either one is enough to keep it.
                    if (signer.UnsignedAttributes?[ltvAttr] is null && !hasDss)
                    {
                        info.VsechnyPodpisyJsouLTV = false;
                    }
                }

                // The document-wide expiry is the earliest of all per-signer candidates; a signer
                // whose certificate was not found adds nothing here but is still counted.
                if (certValidTo is not null)
                {
                    if (info.NejblizsiExpirace is null || certValidTo < info.NejblizsiExpirace)
                    {
                        info.NejblizsiExpirace = certValidTo;
                    }
                }
            }

        }
    }
}
