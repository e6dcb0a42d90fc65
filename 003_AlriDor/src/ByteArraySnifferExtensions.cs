/*
 * Classifies a byte array by its leading bytes and, for zip and OLE containers, by looking inside,
 * then turns that class into binary or text verdicts. DetectFileKind runs an ordered chain of
 * checks where the first match wins, so moving a check can change results for inputs that several
 * checks would accept. Zip data is opened and searched for entry names and a mimetype entry. OLE
 * compound files are searched for stream-name strings. IsBinary and IsText both call
 * DetectFileKind and map each kind to a fixed answer; only IsText goes on for Unknown, trying BOM
 * and UTF-16 byte patterns, an encoding guess from an extension method, and readability ratios on
 * a decoded sample.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using AlriDor.Extensions;
using Telerik.Windows.Zip;

public static class ByteArraySnifferExtensions
{
    /// <summary>
    /// Unknown is what DetectFileKind returns for null, empty or unmatched input, and IsText treats
    /// it as the cue to fall back to encoding heuristics.
    /// </summary>
    public enum FileKind
    {
        Unknown,

        Pdf,

        Rtf,
        OleCompound,
        Doc,
        Xls,
        Ppt,
        OutlookMsg,

        Zip,
        Docx, Xlsx, Pptx, Odt, Ods, Odp, Xps, AsicE, AsicS,
        GZip, SevenZip, Rar4, Rar5, BZip2, Xz,

        Png, Jpeg, Gif, Bmp, Tiff, Webp,

        Mp3_ID3, Mp3_Frame,
        Wav,
        Flac,
        Ogg,
        Mp4_Mov,
        Mkv_Webm,

        ExeOrDll_MZ,
        Elf,
        MachO,

        Pem,

        DerAsn1Sequence,

        Pkcs12_Probably,
        Pkcs7_Probably,
        SshKey,

        Eml,
        Mbox,
        Xml,
        Json,
        Html,
        CsvLike
    }

    /// <summary>
    /// Each check reads only a fixed prefix or bounded window, except the zip branch, which hands
    /// the whole array to the archive reader.
    /// </summary>
    public static FileKind DetectFileKind(this byte[] data)
    {
        if (data == null || data.Length == 0)
            return FileKind.Unknown;

        if (StartsWithAscii(data, "%PDF-")) return FileKind.Pdf;
        if (StartsWithAscii(data, "{\\rtf")) return FileKind.Rtf;

        // GZip is tested before the zip branch and never reaches the archive reader.
        if (IsGZip(data)) return FileKind.GZip;

        // Any of the four two-byte suffixes after the zip prefix sends the data to
        // TryDetectZipInnerKind, which always returns a kind and never Unknown, so zip-signed
        // input never reaches the checks below.
        if (IsZipSignature(data))
        {
            FileKind inner = TryDetectZipInnerKind(data);

            // If it's a zip but not an OpenXML/ODF/XPS/ASiC, report Zip.
            if (inner == FileKind.Zip) return FileKind.Zip;

            return inner;
        }

        // OLE data always returns here, as Doc, Xls, Ppt, OutlookMsg or the generic OleCompound.
        if (IsOleCompound(data))
            return DetectOleKindHeuristic(data);

        // Each of these signatures is compared byte for byte from offset 0 by StartsWith; a
        // shorter array simply fails the test.
        if (StartsWith(data, new byte[] { 0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C })) return FileKind.SevenZip;
        if (StartsWith(data, new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07, 0x00 })) return FileKind.Rar4;
        if (StartsWith(data, new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07, 0x01, 0x00 })) return FileKind.Rar5;
        if (StartsWithAscii(data, "BZh")) return FileKind.BZip2;
        if (StartsWith(data, new byte[] { 0xFD, 0x37, 0x7A, 0x58, 0x5A, 0x00 })) return FileKind.Xz;

        if (StartsWith(data, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A })) return FileKind.Png;
        if (data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF) return FileKind.Jpeg;
        if (StartsWithAscii(data, "GIF87a") || StartsWithAscii(data, "GIF89a")) return FileKind.Gif;
        // Only two bytes are compared here, so any input whose first two bytes match is reported
        // as Bmp and never reaches the later checks.
        if (StartsWithAscii(data, "BM")) return FileKind.Bmp;
        if (StartsWith(data, new byte[] { 0x49, 0x49, 0x2A, 0x00 }) || StartsWith(data, new byte[] { 0x4D, 0x4D, 0x00, 0x2A })) return FileKind.Tiff;
        if (IsWebp(data)) return FileKind.Webp;

        if (StartsWithAscii(data, "ID3")) return FileKind.Mp3_ID3;
        // The second byte only needs its top three bits set: for example 0xFF 0xFB passes because
        // 0xFB & 0xE0 is 0xE0.
        if (data.Length >= 2 && data[0] == 0xFF && (data[1] & 0xE0) == 0xE0) return FileKind.Mp3_Frame;
        // Wav and Webp share the same first four bytes; IsRiffWave and IsWebp tell them apart only
        // by bytes 8 to 11.
        if (IsRiffWave(data)) return FileKind.Wav;
        if (StartsWithAscii(data, "fLaC")) return FileKind.Flac;
        if (StartsWithAscii(data, "OggS")) return FileKind.Ogg;
        if (IsMp4Mov(data)) return FileKind.Mp4_Mov;

        if (StartsWith(data, new byte[] { 0x1A, 0x45, 0xDF, 0xA3 })) return FileKind.Mkv_Webm;

        // Like the Bmp test, this is a two-byte prefix match.
        if (StartsWithAscii(data, "MZ")) return FileKind.ExeOrDll_MZ;
        if (StartsWith(data, new byte[] { 0x7F, 0x45, 0x4C, 0x46 })) return FileKind.Elf;
        if (IsMachO(data)) return FileKind.MachO;

        // PEM and SSH keys are text, and they are matched before the DER test and the generic text
        // heuristics so those do not claim them.
        if (LooksLikePem(data)) return FileKind.Pem;

        if (LooksLikeSshKey(data)) return FileKind.SshKey;

        // Any input of two or more bytes whose first byte is 0x30 stops here, so the text
        // heuristics below never see it.
        if (LooksLikeDerSequence(data))
            return GuessDerSubtype(data);

        // Heuristic text formats (EML/XML/JSON/HTML/CSV).
        FileKind textGuess = DetectEmailOrTextHeuristic(data);
        if (textGuess != FileKind.Unknown)
            return textGuess;

        return FileKind.Unknown;
    }

    /// <summary>
    /// IsBinary returning false does not mean the data is text: Unknown, null and empty all give
    /// false here, while IsText may still say true or false for Unknown.
    /// </summary>
    public static bool IsBinary(this byte[] data)
    {
        if (data == null || data.Length == 0)
            return false;

        FileKind kind = DetectFileKind(data);
        switch (kind)
        {
            case FileKind.Rtf:
            case FileKind.Pem:
            case FileKind.SshKey:
            case FileKind.Eml:
            case FileKind.Mbox:
            case FileKind.Xml:
            case FileKind.Json:
            case FileKind.Html:
            case FileKind.CsvLike:
                return false;

            case FileKind.Pdf:
            case FileKind.OleCompound:
            case FileKind.Doc:
            case FileKind.Xls:
            case FileKind.Ppt:
            case FileKind.OutlookMsg:
            case FileKind.Zip:
            case FileKind.Docx:
            case FileKind.Xlsx:
            case FileKind.Pptx:
            case FileKind.Odt:
            case FileKind.Ods:
            case FileKind.Odp:
            case FileKind.Xps:
            case FileKind.AsicE:
            case FileKind.AsicS:
            case FileKind.GZip:
            case FileKind.SevenZip:
            case FileKind.Rar4:
            case FileKind.Rar5:
            case FileKind.BZip2:
            case FileKind.Xz:
            case FileKind.Png:
            case FileKind.Jpeg:
            case FileKind.Gif:
            case FileKind.Bmp:
            case FileKind.Tiff:
            case FileKind.Webp:
            case FileKind.Mp3_ID3:
            case FileKind.Mp3_Frame:
            case FileKind.Wav:
            case FileKind.Flac:
            case FileKind.Ogg:
            case FileKind.Mp4_Mov:
            case FileKind.Mkv_Webm:
            case FileKind.ExeOrDll_MZ:
            case FileKind.Elf:
            case FileKind.MachO:
            case FileKind.DerAsn1Sequence:
            case FileKind.Pkcs12_Probably:
            case FileKind.Pkcs7_Probably:
                return true;

            case FileKind.Unknown:
            default:
                return false;
        }
    }

    public static bool IsText(this byte[] data)
    {
        if (data == null || data.Length == 0)
            return false;

        // First, let our signature detection tell us what kind of blob this is.
        FileKind kind = DetectFileKind(data);

        // The true and false groups here mirror the groups in IsBinary, so the two methods agree
        // on every known kind and differ only in how Unknown is handled.
        switch (kind)
        {
            case FileKind.Rtf:
            case FileKind.Pem:
            case FileKind.SshKey:
            case FileKind.Eml:
            case FileKind.Mbox:
            case FileKind.Xml:
            case FileKind.Json:
            case FileKind.Html:
            case FileKind.CsvLike:
                return true;

            case FileKind.Pdf:
            case FileKind.OleCompound:
            case FileKind.Doc:
            case FileKind.Xls:
            case FileKind.Ppt:
            case FileKind.OutlookMsg:
            case FileKind.Zip:
            case FileKind.Docx:
            case FileKind.Xlsx:
            case FileKind.Pptx:
            case FileKind.Odt:
            case FileKind.Ods:
            case FileKind.Odp:
            case FileKind.Xps:
            case FileKind.AsicE:
            case FileKind.AsicS:
            case FileKind.GZip:
            case FileKind.SevenZip:
            case FileKind.Rar4:
            case FileKind.Rar5:
            case FileKind.BZip2:
            case FileKind.Xz:
            case FileKind.Png:
            case FileKind.Jpeg:
            case FileKind.Gif:
            case FileKind.Bmp:
            case FileKind.Tiff:
            case FileKind.Webp:
            case FileKind.Mp3_ID3:
            case FileKind.Mp3_Frame:
            case FileKind.Wav:
            case FileKind.Flac:
            case FileKind.Ogg:
            case FileKind.Mp4_Mov:
            case FileKind.Mkv_Webm:
            case FileKind.ExeOrDll_MZ:
            case FileKind.Elf:
            case FileKind.MachO:
            case FileKind.DerAsn1Sequence:
            case FileKind.Pkcs12_Probably:
            case FileKind.Pkcs7_Probably:
                return false;

            case FileKind.Unknown:
            default:
                // fall through to encoding heuristics
                break;
        }

        // A BOM or a UTF-16 zero-byte pattern is enough to call the data text without decoding it.
        if (HasBomOrUtf16Pattern(data))
            return true;

        // When the extension method finds no code page, the byte-level check on the first 4 KB
        // decides instead.
        if (!data.TryGetEncoding(out int codePage))
            return LooksLikeReadableText(data);

        // Large inputs are decoded from a head-and-tail sample of at most 8192 bytes, not the
        // whole array.
        byte[] sample = GetSample(data, 8192);

        string decoded;
        try
        {
            // GetEncoding throws for a code page the runtime cannot provide, and that failure is
            // reported as not text.
            decoded = Encoding.GetEncoding(codePage).GetString(sample);
        }
        catch
        {
            return false;
        }

        return IsMostlyReadable(decoded, codePage);
    }

    // ============================================================
    // UTF-16 / BOM helpers
    // ============================================================
    private static bool HasBomOrUtf16Pattern(byte[] data)
    {
        // Fewer than two bytes can hold neither a BOM nor a pattern, so such input is rejected
        // first.
        if (data == null || data.Length < 2)
            return false;

        // The UTF-32 LE test must come before the UTF-16 LE test, because its first two bytes are
        // the same as the UTF-16 LE BOM and would otherwise be reported by that test.
        if (data.Length >= 4)
        {
            if (data[0] == 0xFF && data[1] == 0xFE && data[2] == 0x00 && data[3] == 0x00)
                return true; // UTF-32 LE BOM
            if (data[0] == 0x00 && data[1] == 0x00 && data[2] == 0xFE && data[3] == 0xFF)
                return true; // UTF-32 BE BOM
        }

        if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
            return true; // UTF-8 BOM

        if (data[0] == 0xFF && data[1] == 0xFE) return true; // UTF-16 LE BOM
        if (data[0] == 0xFE && data[1] == 0xFF) return true; // UTF-16 BE BOM

        // Without any BOM, text can still count as UTF-16 when the zero-byte pattern holds in
        // either byte order.
        if (LooksLikeUtf16LE(data) || LooksLikeUtf16BE(data))
            return true;

        return false;
    }

    private static bool LooksLikeUtf16LE(byte[] data)
    {
        // Scans at most the first 4096 bytes and counts zeros at odd offsets; at least 60 percent
        // must be zero. Example: 100 bytes of ASCII encoded as UTF-16LE have 50 odd offsets, all
        // zero, and 50 is at least 30, so this returns true.
        int zeroOdd = 0;
        int oddCount = 0;

        int n = System.Math.Min(data.Length, 4096);
        // Inputs under 64 bytes are rejected, because too few samples would let a handful of zero
        // bytes pass.
        if (n < 64) return false;

        // UTF-16LE: low byte then 0x00.
        for (int i = 1; i < n; i += 2)
        {
            oddCount++;
            if (data[i] == 0x00) zeroOdd++;
        }

        return oddCount >= 16 && zeroOdd >= oddCount * 0.60;
    }

    private static bool LooksLikeUtf16BE(byte[] data)
    {
        // Same test as LooksLikeUtf16LE but on even offsets, where UTF-16BE puts the zero high
        // byte of ASCII characters.
        int zeroEven = 0;
        int evenCount = 0;

        int n = System.Math.Min(data.Length, 4096);
        if (n < 64) return false;

        // UTF-16BE: 0x00 then low byte.
        for (int i = 0; i < n; i += 2)
        {
            evenCount++;
            if (data[i] == 0x00) zeroEven++;
        }

        return evenCount >= 16 && zeroEven >= evenCount * 0.60;
    }

    // ============================================================
    // Sampling + readability heuristics
    // ============================================================
    private static byte[] GetSample(byte[] data, int maxBytes)
    {
        // Inputs that fit are returned as the same array without copying. Example: for 20000 bytes
        // and maxBytes 8192, half is 4096, so the sample is bytes 0 to 4095 followed by the last
        // 4096 bytes, starting at offset 15904.
        if (data.Length <= maxBytes)
            return data;

        int half = maxBytes / 2;
        byte[] sample = new byte[maxBytes];

        System.Buffer.BlockCopy(data, 0, sample, 0, half);
        System.Buffer.BlockCopy(data, data.Length - (maxBytes - half), sample, half, maxBytes - half);

        return sample;
    }

    /// <summary>
    /// Scores each decoded character as readable or bad and passes only when both the readable
    /// share and the absolute bad count meet the limits.
    /// </summary>
    private static bool IsMostlyReadable(string s, int codePage)
    {
        if (string.IsNullOrEmpty(s))
            return false;

        int readable = 0;
        int bad = 0;

        foreach (char c in s)
        {
            switch (c)
            {
                // --- Normal text characters ---
                case '\t':
                case '\r':
                case '\n':
                case ' ':
                    readable++;
                    break;

                default:
                    // The weights make decoding failures count most: a replacement character adds
                    // 3, a control character other than tab, CR or LF adds 2, and anything else
                    // that is not a letter, digit, punctuation or symbol adds 1.
                    if (c == '\uFFFD')
                        bad += 3;
                    else if (char.IsControl(c))
                        bad += 2;
                    else if (char.IsLetterOrDigit(c) || char.IsPunctuation(c) || char.IsSymbol(c))
                        readable++;
                    else
                        bad++;
                    break;
            }
        }

        int total = readable + bad;
        if (total == 0)
            return false;

        double ratio = readable / (double)total;

        // Code pages 65001 and 20127 get the stricter limits. Example: 92 readable and 4 control
        // characters give bad 8 and ratio 92/100 = 0.92, which fails here because bad is over 5
        // but passes the other branch, where up to 20 is allowed.
        bool utf8 = codePage == 65001 || codePage == 20127;

        if (utf8)
            return ratio >= 0.90 && bad <= 5;
        else
            return ratio >= 0.85 && bad <= 20;
    }

    private static bool LooksLikeReadableText(byte[] data)
    {
        // Works on raw bytes without decoding and looks at no more than the first 4096 bytes.
        int n = System.Math.Min(data.Length, 4096);
        int ok = 0;
        int bad = 0;

        for (int i = 0; i < n; i++)
        {
            byte b = data[i];

            // A single zero byte anywhere in the window rejects the whole input, whatever the
            // other bytes are.
            if (b == 0x00)
            {
                // Raw 0x00 in a supposed text file is suspicious
                // (unless it's UTF-16 pre-encoded which would have BOM)
                return false;
            }

            switch (b)
            {
                case 0x09: // \t
                case 0x0A: // \n
                case 0x0D: // \r
                    ok++;
                    break;

                default:
                    if (b >= 0x20 && b <= 0x7E)          // printable ASCII
                        ok++;
                    else if (b >= 0xC2 && b <= 0xF4)     // UTF-8 high-density text tendency
                        ok++;
                    else
                        bad++;
                    break;
            }
        }

        // The test is strictly greater than 0.85: 860 good bytes out of 1000 pass, 850 do not.
        return (ok / (double)n) > 0.85;
    }


    /// <summary>
    /// Tests markers in a fixed order and returns the first match; anything unmatched or unreadable
    /// is reported as plain Zip.
    /// </summary>
    private static FileKind TryDetectZipInnerKind(byte[] data)
    {
        try
        {
            using (var ms = new MemoryStream(data))
            using (var za = ZipArchive.Read(ms))
            {
                // Backslashes are turned into forward slashes, so entry names written with either
                // separator match the prefixes and paths below.
                var names = za.Entries.Select(e => (e.FullName ?? string.Empty).Replace('\\', '/')).ToList();

                bool Has(string path) => names.Any(n => n.Equals(path, StringComparison.OrdinalIgnoreCase));
                bool Starts(string prefix) => names.Any(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

                // OpenXML
                if (Starts("word/") && Has("[Content_Types].xml")) return FileKind.Docx;
                if (Starts("xl/") && Has("[Content_Types].xml")) return FileKind.Xlsx;
                if (Starts("ppt/") && Has("[Content_Types].xml")) return FileKind.Pptx;

                // XPS
                if (Has("FixedDocSeq.fdseq") && Has("_rels/.rels")) return FileKind.Xps;

                // ODF (mimetype must be first, typically "mimetype" entry)
                FileKind odf = TryDetectOpenDocumentByMimetype(za);
                if (odf != FileKind.Unknown) return odf;

                // Fallback to structural check:
                if (Has("content.xml") && Has("META-INF/manifest.xml")) return FileKind.Odt;

                // ASiC (ZIP-based)
                FileKind asic = TryDetectAsicByMimetype(za);
                if (asic != FileKind.Unknown) return asic;

                return FileKind.Zip;
            }
        }
        catch
        {
            // Any exception from reading the archive, such as truncated data, is reported as Zip,
            // so callers still get a zip kind.
            return FileKind.Zip;
        }
    }

    private static FileKind TryDetectOpenDocumentByMimetype(ZipArchive archive)
    {
        // The ODF "mimetype" entry is normally the very first ZIP entry and stored uncompressed.
        var mimeEntry = archive.Entries.FirstOrDefault(e =>
            string.Equals(e.FullName, "mimetype", StringComparison.OrdinalIgnoreCase));

        // Without a mimetype entry the ODF test has nothing to read, and the caller moves on to
        // the structural check.
        if (mimeEntry == null) return FileKind.Unknown;

        try
        {
            using (var s = mimeEntry.Open())
            {
                // The first 200 bytes of the entry are trimmed and must equal one of the three
                // strings exactly, ignoring case; a failure to open or read it yields Unknown.
                string content = ReadAsciiPrefix(s, 200).Trim();

                if (content.Equals("application/vnd.oasis.opendocument.text", StringComparison.OrdinalIgnoreCase))
                    return FileKind.Odt;

                if (content.Equals("application/vnd.oasis.opendocument.spreadsheet", StringComparison.OrdinalIgnoreCase))
                    return FileKind.Ods;

                if (content.Equals("application/vnd.oasis.opendocument.presentation", StringComparison.OrdinalIgnoreCase))
                    return FileKind.Odp;
            }
        }
        catch
        {
            // ignore
        }

        return FileKind.Unknown;
    }

    private static FileKind TryDetectAsicByMimetype(ZipArchive archive)
    {
        var mimeEntry = archive.Entries.FirstOrDefault(e =>
            string.Equals(e.FullName, "mimetype", StringComparison.OrdinalIgnoreCase));

        if (mimeEntry == null) return FileKind.Unknown;

        try
        {
            using (var s = mimeEntry.Open())
            {
                // Uses the same prefix read and exact, case-insensitive match as the ODF test.
                string content = ReadAsciiPrefix(s, 200).Trim();

                // Typical ASiC mimetypes:
                // - application/vnd.etsi.asic-e+zip
                // - application/vnd.etsi.asic-s+zip
                if (content.Equals("application/vnd.etsi.asic-e+zip", StringComparison.OrdinalIgnoreCase))
                    return FileKind.AsicE;

                if (content.Equals("application/vnd.etsi.asic-s+zip", StringComparison.OrdinalIgnoreCase))
                    return FileKind.AsicS;
            }
        }
        catch
        {
            // ignore
        }

        return FileKind.Unknown;
    }

    // ============================================================
    // Binary signature helpers
    // ============================================================
    private static bool IsOleCompound(byte[] data)
    {
        // All eight header bytes must match, and data shorter than eight bytes never does.
        return data.Length >= 8
               && data[0] == 0xD0 && data[1] == 0xCF 
               && data[2] == 0x11 && data[3] == 0xE0 
               && data[4] == 0xA1 && data[5] == 0xB1 
               && data[6] == 0x1A && data[7] == 0xE1;
    }

    private static FileKind DetectOleKindHeuristic(byte[] data)
    {
        // The first 64 KB are scanned as printable ASCII, with every other byte turned into a
        // space, so only stream names stored as single-byte ASCII can match.
        string ascii = GetAsciiHaystack(data, 64 * 1024);

        // The first matching name wins, in the order Doc, Xls, Ppt.
        if (ascii.IndexOf("WordDocument", StringComparison.OrdinalIgnoreCase) >= 0) return FileKind.Doc;
        if (ascii.IndexOf("Workbook", StringComparison.OrdinalIgnoreCase) >= 0) return FileKind.Xls;
        if (ascii.IndexOf("PowerPoint Document", StringComparison.OrdinalIgnoreCase) >= 0) return FileKind.Ppt;

        // MSG files often include "__substg1.0_" streams
        if (ascii.IndexOf("__substg1.0_", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            // The MSG marker alone is not enough; a Recipient or Subject string must also appear
            // in the same window, or the result is the generic OleCompound.
            if (ascii.IndexOf("Recipient", StringComparison.OrdinalIgnoreCase) >= 0 ||
                ascii.IndexOf("Subject", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return FileKind.OutlookMsg;
            }
        }

        return FileKind.OleCompound;
    }

    private static bool LooksLikeDerSequence(byte[] data)
    {
        // SEQUENCE tag = 0x30
        if (data.Length < 2) return false;
        // Only the first byte is checked, along with a minimum length of two; the length fields
        // that follow are not read.
        if (data[0] != 0x30) return false;

        return true;
    }

    private static FileKind GuessDerSubtype(byte[] data)
    {
        // Keep it simple: larger DER blobs are treated as probable keystores.
        if (data.Length > 10 * 1024)
            return FileKind.Pkcs12_Probably;

        // Inputs of 10240 bytes or fewer land here, and anything larger is returned as
        // Pkcs12_Probably.
        return FileKind.DerAsn1Sequence;
    }

    private static bool LooksLikePem(byte[] data)
    {
        // Looks at most at the first 256 bytes, cut at the first zero byte and with a leading BOM
        // and whitespace trimmed, so indented PEM text still matches.
        string trimmed = ReadUtf8PrefixTrim(data, 256);
        return trimmed.StartsWith("-----BEGIN", StringComparison.Ordinal);
    }

    private static bool LooksLikeSshKey(byte[] data)
    {
        // Only the first 64 bytes are read, with the same BOM and whitespace trimming as the PEM
        // test.
        string trimmed = ReadUtf8PrefixTrim(data, 64);
        return trimmed.StartsWith("ssh-", StringComparison.Ordinal);
    }

    // ============================================================
    // Fallback heuristics
    // ============================================================
    private static FileKind DetectEmailOrTextHeuristic(byte[] data)
    {
        // Look at the first 2KB as UTF-8-ish / ASCII-ish text.
        string head = ReadUtf8PrefixTrim(data, 2048);

        // The head is empty when the data starts with a zero byte or holds only whitespace, and
        // then no text kind is reported.
        if (head.Length == 0)
            return FileKind.Unknown;

        // Email messages (EML)
        if (head.IndexOf("MIME-Version:", StringComparison.OrdinalIgnoreCase) >= 0 ||
            head.IndexOf("Content-Type:", StringComparison.OrdinalIgnoreCase) >= 0 ||
            head.StartsWith("From:", StringComparison.OrdinalIgnoreCase) ||
            head.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase))
        {
            // Because this test runs first and searches the whole 2 KB head, any input with a
            // MIME-Version or Content-Type header in that window is Eml, mbox data included. After
            // it, HTML is tested before XML because the XML test accepts any leading angle
            // bracket, and JSON only sees braces here because RTF was matched earlier.
            return FileKind.Eml;
        }

        // MBOX usually starts with "From " at byte 0 and contains newline-based separators
        if (head.StartsWith("From ", StringComparison.Ordinal) || head.IndexOf("\nFrom ", StringComparison.Ordinal) >= 0)
            return FileKind.Mbox;

        // HTML
        if (head.StartsWith("<!DOCTYPE", StringComparison.OrdinalIgnoreCase) ||
            head.StartsWith("<html", StringComparison.OrdinalIgnoreCase))
            return FileKind.Html;

        // XML
        if (head.StartsWith("<?xml", StringComparison.Ordinal) || head.StartsWith("<", StringComparison.Ordinal))
            return FileKind.Xml;

        // JSON-ish
        if (head.StartsWith("{", StringComparison.Ordinal) || head.StartsWith("[", StringComparison.Ordinal))
            return FileKind.Json;

        // CSV-ish:
        // simple heuristic: contains commas or semicolons and newlines in first 2KB
        if ((head.IndexOf(',') >= 0 || head.IndexOf(';') >= 0) && (head.IndexOf('\n') >= 0 || head.IndexOf('\r') >= 0))
            return FileKind.CsvLike;

        // CSV needs both a comma or semicolon and a line break in the head; one-line input gets
        // Unknown.
        return FileKind.Unknown;
    }

    // ============================================================
    // byte[] / text conversion helpers
    // ============================================================
    private static bool StartsWith(byte[] data, byte[] sig)
    {
        // A signature longer than the data can never match, so short input returns false without
        // any indexing.
        if (data.Length < sig.Length) return false;
        for (int i = 0; i < sig.Length; i++)
            if (data[i] != sig[i]) return false;
        return true;
    }

    private static bool StartsWithAscii(byte[] data, string ascii)
    {
        // Each character is cast to a byte, so only ASCII strings give a meaningful comparison.
        if (data.Length < ascii.Length) return false;
        for (int i = 0; i < ascii.Length; i++)
            if (data[i] != (byte)ascii[i]) return false;
        return true;
    }

    private static bool IsGZip(byte[] data)
    {
        // Only two bytes are compared, so this is a loose test and it runs early in
        // DetectFileKind.
        return data.Length >= 2 && data[0] == 0x1F && data[1] == 0x8B;
    }

    private static bool IsZipSignature(byte[] data)
    {
        // All four accepted forms share the same first two bytes and differ only in bytes 2 and 3.
        if (data.Length < 4) return false;
        if (data[0] == 0x50 && data[1] == 0x4B)
        {
            // 0x04034B50 local header, 0x06054B50 EOCD, 0x08074B50 spanning, 0x02014B50 central dir
            if ((data[2] == 0x03 && data[3] == 0x04) ||
                (data[2] == 0x05 && data[3] == 0x06) ||
                (data[2] == 0x07 && data[3] == 0x08) ||
                (data[2] == 0x01 && data[3] == 0x02))
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsRiffWave(byte[] data)
    {
        // Bytes 4 to 7, the RIFF size field, are skipped; only the two four-byte tags are
        // compared.
        if (data.Length < 12) return false;

        return data[0] == 0x52 && data[1] == 0x49 && data[2] == 0x46 && data[3] == 0x46 // "RIFF"
               && data[8] == 0x57 && data[9] == 0x41 && data[10] == 0x56 && data[11] == 0x45; // "WAVE"
    }

    private static bool IsWebp(byte[] data)
    {
        if (data.Length < 12) return false;

        // RIFF....WEBP
        return data[0] == 0x52 && data[1] == 0x49 && data[2] == 0x46 && data[3] == 0x46 // "RIFF"
               && data[8] == 0x57 && data[9] == 0x45 && data[10] == 0x42 && data[11] == 0x50; // "WEBP"
    }

    private static bool IsMp4Mov(byte[] data)
    {
        // ISO BMFF: size (4 bytes) + "ftyp" at offset 4
        if (data.Length < 12) return false;
        // The leading four-byte size is not checked, and only the tag at offset 4 decides,
        // although 12 bytes are required.
        return data[4] == 0x66 && data[5] == 0x74 && data[6] == 0x79 && data[7] == 0x70; // "ftyp"
    }

    private static bool IsMachO(byte[] data)
    {
        if (data.Length < 4) return false;

        // The first four bytes are read as a big-endian value and compared with two values and
        // their byte-reversed forms, so files written in either byte order match.
        uint m = (uint)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]);
        return m == 0xFEEDFACE || m == 0xCEFAEDFE || m == 0xFEEDFACF || m == 0xCFFAEDFE;
    }

    private static string ReadUtf8PrefixTrim(byte[] data, int maxBytes)
    {
        // The decoded text is cut at the first zero byte, so UTF-16 text with ASCII content comes
        // out as at most one character here.
        int len = System.Math.Min(data.Length, maxBytes);

        // Stop at first null
        for (int i = 0; i < len; i++)
        {
            if (data[i] == 0x00)
            {
                len = i;
                break;
            }
        }

        try
        {
            // A failure in decoding gives an empty string, which every caller treats as no match.
            string s = Encoding.UTF8.GetString(data, 0, len);
            // Trim BOM if present:
            return s.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
        }
        catch
        {
            return string.Empty;
        }
    }

    private static string ReadAsciiPrefix(Stream s, int maxBytes)
    {
        // A single Read call is made, and only the bytes it returns are decoded; a negative count
        // would be clamped to zero.
        byte[] buffer = new byte[maxBytes];
        int read = s.Read(buffer, 0, buffer.Length);
        return Encoding.ASCII.GetString(buffer, 0, System.Math.Max(0, read));
    }

    private static string GetAsciiHaystack(byte[] data, int maxBytes)
    {
        // The result has exactly one character per byte read, at most maxBytes of them, so string
        // offsets match byte offsets in the data.
        int len = System.Math.Min(data.Length, maxBytes);
        char[] chars = new char[len];

        for (int i = 0; i < len; i++)
        {
            byte b = data[i];
            chars[i] = b >= 32 && b <= 126 ? (char)b : ' ';
        }

        return new string(chars);
    }
}
