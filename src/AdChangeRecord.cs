/*
 * Turns one block of key-and-value change text into a record of a directory change, then lets
 * callers match that record against change elements and add placeholder details for the attribute
 * names it found. The public constructor tests the text for an ordered chain of marker strings and
 * hands it to the first parser that fits, while the static Parse covers two further shapes. Every
 * parser splits the text into lines and each line into a key and a value, then copies recognised
 * values into the shared fields. A later line with the same key overwrites an earlier one, and
 * some keys only act once an earlier line has set EventId or ChangeKind, so line order in the text
 * matters. Afterwards Matches compares the record with an ADChangeElem, AddChangeDetail fills gaps
 * in that element's details, and UpdateChangeKind can turn a Modified record into Added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using System.Globalization;
using System.DirectoryServices;

using ADCRLib.LDAPOperations;
using EllaVanLib;

using System.Management;
using ADDUMPLib;
using System.Diagnostics;
using System.Security.AccessControl;
using ADCRLib;


/// <summary>
/// One instance is built per block of text. The parse methods fill its fields as side effects, and
/// Matches, UpdateChangeKind and AddChangeDetail read them afterwards; Matches also rewrites
/// ObjectName in one of its branches.
/// </summary>
public sealed class AdChangeRecord
{
    #region Classes

    /// <summary>
    /// Wraps a numeric source code. The constructor routes on 2000. The object-access parsers
    /// assign 2001, 2003 and 2008, the object-change parser assigns 0, and ParseSourceKind takes
    /// any integer found in the text. Matches only uses ResourceName when Code is above 0.
    /// </summary>
    public sealed class SourceKind
    {
        public int Code = 0;
        public SourceKind(int code) => this.Code = code;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The text exactly as it was passed in. Every parser re-reads it from the start, and none of
    /// them changes it.
    /// </summary>
    public string RawText;
    /// <summary>
    /// Starts at -1 and is replaced when an id line is read. The 4662, 565 and 566 parsers write
    /// those fixed numbers instead of the line's value. Key selection in ParseDirectoryChangeJob,
    /// the detail capture in the account-added parsers and every branch of Matches depend on it.
    /// </summary>
    public long EventId;
    /// <summary>
    /// Parsed with NumberStyles.AllowHexSpecifier, so a value of 1A gives 26 and FFFFFFFF gives -1.
    /// A value that fails to parse leaves 0, because TryParse writes 0 to its out argument on
    /// failure. AddChangeDetail copies it into each placeholder.
    /// </summary>
    public Int32 HexTimestamp;
    /// <summary>
    /// Holds whatever form the chosen parser extracts: a trimmed substring, a raw value, a GUID
    /// from an LDAP search, or a name converted by the dumper. Matches compares it with the
    /// element's GUID or, in one case, with its path.
    /// </summary>
    public String ObjectName;
    /// <summary>
    /// Created empty by both entry points, so parsers can append without null checks. It gets a
    /// fixed entry for two operation prefixes and resolved class names from values lines.
    /// Duplicates are not filtered here; AddChangeDetail absorbs them.
    /// </summary>
    public List<String> Values;

    /// <summary>
    /// Created on first use in ParseDirectoryChangeWithDnJob and reused for later lines of the same
    /// record. No other parser touches it.
    /// </summary>
    private ADDUMPLib.IADDumper dumper;
    /// <summary>
    /// parseDomainNC may rewrite it to the part of the pair line before the backslash. In
    /// ParseSecurityDescriptorJob it must already be set when the descriptor line arrives, or the
    /// readable conversion is skipped.
    /// </summary>
    public string DomainName;
    public string ServerName;
    // when the change was made
    public string ChangeTimeText;
    /// <summary>
    /// Recomputed by ADSnapshot.ParseDateTime whenever a time line is read, so it always matches
    /// the last ChangeTimeText. AddChangeDetail stores it under the domain-and-server key of each
    /// placeholder.
    /// </summary>
    public DateTime ChangeTime;
    /// <summary>
    /// Starts as NoData. Most parsers set it before their loop, but the directory-change and
    /// object-access parsers take it from an operation line. In those parsers, keys that test
    /// ChangeKind only act on lines read after that operation line.
    /// </summary>
    public ChangeType ChangeKind;
    /// <summary>
    /// Filled from different keys by different parsers. It stays null when neither the chosen
    /// parser nor the text sets it.
    /// </summary>
    public string ObjectClass = null;
    /// <summary>
    /// The attribute-change parsers keep an unescaped name only when it contains a fixed marker;
    /// otherwise they fall back to a later line.
    /// </summary>
    public string AttributeName = null;

    /// <summary>
    /// Set only by the object-access and object-change parsers. When it is non-empty and Source has
    /// a positive code, Matches compares by resolved class name instead of by GUID.
    /// </summary>
    public string ResourceName = null;
    /// <summary>
    /// Filled only through Parse. It first holds SDDL converted from hex; when ADChangeSecure
    /// returns a non-empty readable form, that form replaces it. An empty string means the hex
    /// conversion failed.
    /// </summary>
    public string SddlText = null;
    /// <summary>
    /// Set only by the three DN-aware parsers and read only through GetDistinguishedName.
    /// </summary>
    private string distinguishedName = null;

    /// <summary>
    /// Starts empty, not null, and only ReadDomainServerPair fills it. parseDomainNC reads it, so
    /// in parsers that never call ReadDomainServerPair, parseDomainNC has no effect.
    /// </summary>
    private string domainServerPair = string.Empty;
    /// <summary>
    /// May be replaced during parsing. Matches reads both its presence and its Code together with
    /// EventId.
    /// </summary>
    public SourceKind Source = null;
    /// <summary>
    /// Compared, ignoring case, with the text before the marker in the second part of a values
    /// line. A match on either this message or the next one sets IsSystemChange.
    /// </summary>
    private string universalGroupMessage = "Security Group is Changed to Universal";
    private string universalGroupMessageTypo = "Security Group in Chanaged to Universal";

    /// <summary>
    /// Set only for ModifiedInternal records whose values line carries one of the two messages.
    /// Another record's UpdateChangeKind reads it to decide whether to switch itself to Added.
    /// </summary>
    public bool IsSystemChange = false;
    /// <summary>
    /// Filled from the class line by the account-added parsers, only when EventId is already 644 in
    /// the 2003 form or 4740 in the 2008 form, or from outside through SetDetail.
    /// </summary>
    private string detail = string.Empty;

    /// <summary>
    /// Returns null unless one of the DN-aware parsers read a matching line.
    /// </summary>
    public string GetDistinguishedName() => distinguishedName;

    public string GetDetail() => detail;

    public void SetDetail(string value) => detail = value;
    #endregion


    // Constructor
    private AdChangeRecord()
    {
    }
    /// <summary>
    /// Picks at most one parser by testing RawText for marker strings in a fixed order and stops at
    /// the first hit. Text that carries markers from two branches therefore always goes to the
    /// earlier branch. A null rawText throws NullReferenceException at the first Contains call.
    /// </summary>
    public AdChangeRecord(string rawText, SourceKind source)
    {
        // Stored before any test because the object-access choice below reads it. Several parsers
        // later overwrite it with a new SourceKind, and ParseSourceKind replaces it with the code
        // found in the text.
        this.Source = source;
        this.RawText = rawText;
        this.Values = new List<string>();

        // These defaults are what a caller sees when no marker matches: no parser runs, ChangeKind
        // stays NoData, EventId stays -1 and Values stays empty.
        this.ChangeKind = ChangeType.NoData;
        this.EventId = -1;

        // This test comes first, so text that also carries any other marker still only has its
        // source code read. ParseSourceKind sets nothing but Source.
        if (this.RawText.Contains(StringTable.bzt(638468410)))
        {
            ParseSourceKind();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471908)))
        {
            // Both sides are lower-cased here, unlike every other test in the chain, so this
            // marker is found regardless of case. When it is absent, the text goes to
            // ParseObjectChangeJob instead.
            if ((this.RawText.ToLower().Contains(StringTable.bzt(638471931).ToLower())))
            {
                // Source code 2000 selects the 565 parser, which then gives the record the code 2001.
                // Any other Source, including null, goes to the 566 parser.
                if ((this.Source != null) && (this.Source.Code == 2000))
                {
                    ParseObjectAccess565Job();
                }
                else
                    ParseObjectAccess566Job();
            }
            else
            {
                ParseObjectChangeJob();
            }
        }
        else if (this.RawText.Contains(StringTable.bzt(638471901)))
        {
            // Tested before the DN form, so text containing both markers is parsed by the parser
            // that never sets the distinguished name.
            ParseDirectoryChangeJob();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471852)))
        {
            ParseDirectoryChangeWithDnJob();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471868)) || this.RawText.Contains(StringTable.bzt(638471859)))
        {
            // Either of two markers selects the 2003 modified parser. The next test selects the
            // 2008 one, so text with markers of both goes to the 2003 parser.
            ParseModified2003Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471810)) || this.RawText.Contains(StringTable.bzt(638471826)))
        {
            ParseModified2008Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471778)))
        {
            // The extended server/domain form is tested before the plain one, so its marker wins
            // when both appear.
            ParseServerDomainExtJob();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471793)))
        {
            ParseServerDomainJob();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471745)))
        {
            // Reached only when no earlier marker is present. The 4662 parser ignores the id
            // line's value and writes 4662 itself.
            ParseObjectAccess4662Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471761)) || this.RawText.Contains(StringTable.bzt(638471712))
            || this.RawText.Contains(StringTable.bzt(638471735)) || this.RawText.Contains(StringTable.bzt(638471686))
            || this.RawText.Contains(StringTable.bzt(638471701)) || this.RawText.Contains(StringTable.bzt(638472164))
            || this.RawText.Contains(StringTable.bzt(638472187)) || this.RawText.Contains(StringTable.bzt(638472138))
            || this.RawText.Contains(StringTable.bzt(638472153)) || this.RawText.Contains(StringTable.bzt(638472104))
            || this.RawText.Contains(StringTable.bzt(638472127)) || this.RawText.Contains(StringTable.bzt(638472078)))
        {
            // Any one of twelve markers selects the 2003 attribute-change parser, which sets
            // Modified before reading any line.
            ParseAttributeChange2003Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638472093)) || this.RawText.Contains(StringTable.bzt(638472045))
            || this.RawText.Contains(StringTable.bzt(638472061)) || this.RawText.Contains(StringTable.bzt(638472013))
            || this.RawText.Contains(StringTable.bzt(638472029)) || this.RawText.Contains(StringTable.bzt(638471981))
            || this.RawText.Contains(StringTable.bzt(638471997)) || this.RawText.Contains(StringTable.bzt(638471949))
            || this.RawText.Contains(StringTable.bzt(638471965)) || this.RawText.Contains(StringTable.bzt(638471405))
            || this.RawText.Contains(StringTable.bzt(638471421)) || this.RawText.Contains(StringTable.bzt(638471373)))
        {
            // Twelve further markers select the 2008 attribute-change parser. The 2003 group is
            // checked first, so it wins when text carries markers from both groups.
            ParseAttributeChange2008Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471389)) || this.RawText.Contains(StringTable.bzt(638471379))
            || this.RawText.Contains(StringTable.bzt(638471329)) || this.RawText.Contains(StringTable.bzt(638471351))
            || this.RawText.Contains(StringTable.bzt(638471301)) || this.RawText.Contains(StringTable.bzt(638471323)))
        {
            // ParseAccountAdded2003Job is reached from four separate branches of this chain, each
            // with its own markers, and ParseAccountAdded2008Job likewise from four. Both set
            // ChangeKind to Added before reading lines.
            ParseAccountAdded2003Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471273)) || this.RawText.Contains(StringTable.bzt(638471295))
            || this.RawText.Contains(StringTable.bzt(638471245)) || this.RawText.Contains(StringTable.bzt(638471235))
            || this.RawText.Contains(StringTable.bzt(638471249)) || this.RawText.Contains(StringTable.bzt(638471207))
            || this.RawText.Contains(StringTable.bzt(638471221)) || this.RawText.Contains(StringTable.bzt(638471179))
            || this.RawText.Contains(StringTable.bzt(638471193)) || this.RawText.Contains(StringTable.bzt(638471663)))
        {
            // Ten markers select the 2003 deleted form. Because this test sits before the next
            // added-form test, text holding a marker from this group and from that group is parsed
            // as Deleted.
            ParseAccountDeleted2003Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471677)) || this.RawText.Contains(StringTable.bzt(638471667)))
        {
            ParseAccountAdded2003Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471617)) || this.RawText.Contains(StringTable.bzt(638471632))
            || this.RawText.Contains(StringTable.bzt(638471591)) || this.RawText.Contains(StringTable.bzt(638471606))
            || this.RawText.Contains(StringTable.bzt(638471557)) || this.RawText.Contains(StringTable.bzt(638471572)))
        {
            ParseAccountAdded2008Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471531)) || this.RawText.Contains(StringTable.bzt(638471546))
            || this.RawText.Contains(StringTable.bzt(638471497)) || this.RawText.Contains(StringTable.bzt(638471512))
            || this.RawText.Contains(StringTable.bzt(638471471)) || this.RawText.Contains(StringTable.bzt(638471486))
            || this.RawText.Contains(StringTable.bzt(638471437)) || this.RawText.Contains(StringTable.bzt(638471452))
            || this.RawText.Contains(StringTable.bzt(638471443)) || this.RawText.Contains(StringTable.bzt(638470882)))
        {
            // Ten markers select the 2008 deleted form, which sets ChangeKind to Deleted before
            // reading lines.
            ParseAccountDeleted2008Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638470897)) || this.RawText.Contains(StringTable.bzt(638470848)))
        {
            ParseAccountAdded2008Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638470871)))
        {
            ParseAccountAdded2003Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638470821)))
        {
            ParseAccountAdded2008Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638470836)))
        {
            ParseAccountAdded2003Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638470794)))
        {
            ParseAccountAdded2008Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638470809)))
        {
            // From here on, single-marker tests pick the object and class modification parsers.
            // All four of them set ChangeKind to Modified before the loop.
            ParseObjectModified2003Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638470767)))
        {
            ParseObjectModified2008Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638470782)))
        {
            ParseClassModified2003Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638470732)))
        {
            ParseClassModified2008Job();
        }
        else if (this.RawText.Contains(StringTable.bzt(638470723)) || this.RawText.Contains(StringTable.bzt(638470738))
            || this.RawText.Contains(StringTable.bzt(638470689)) || this.RawText.Contains(StringTable.bzt(638470704))
            || this.RawText.Contains(StringTable.bzt(638470663)) || this.RawText.Contains(StringTable.bzt(638470678)))
        {
            // Six markers pick the DN-aware modified parser and six more its 2008 form. These are
            // the last tests, so any earlier marker in the text takes precedence.
            ParseModifiedWithDnJob();
        }
        else if (this.RawText.Contains(StringTable.bzt(638471141)) || this.RawText.Contains(StringTable.bzt(638471163))
            || this.RawText.Contains(StringTable.bzt(638471113)) || this.RawText.Contains(StringTable.bzt(638471135))
            || this.RawText.Contains(StringTable.bzt(638471085)) || this.RawText.Contains(StringTable.bzt(638471075)))
        {
            ParseModifiedWithDn2008Job();
        }
    }

    // adds the parsed values that the change doesn't hold yet
    public void AddChangeDetail(ADChangeElem adChangeElem)
    {
        // Each parsed value is tested against three things in turn: the element's object type
        // ignoring case, each existing detail name exactly, and a fixed alias pair. Placeholders
        // are added to arrDetails inside this loop, so a value that occurs twice in Values yields
        // one placeholder: on the second pass the first placeholder's strPropName is found.
        foreach (string strPropertyName in this.Values)
        {
            bool found = false;

            // The object-type test ignores case while the detail test below is exact, so a detail
            // named Foo does not block a value foo.
            if (string.Compare(strPropertyName, adChangeElem.strObjectType, true) == 0)
            {
                found = true;
            }

            if (!found)
            {
                foreach (ADChangeDetails existing in adChangeElem.arrDetails)
                {
                    if (strPropertyName == existing.strPropName)
                    {
                        found = true;
                        break;
                    }
                    // A value equal to one fixed string counts as present when a detail carries a
                    // second fixed string, so that pair is treated as the same property. Only this
                    // direction of the pairing is checked.
                    if (String.Compare(strPropertyName, StringTable.bzt(638455786)) == 0
                        && String.Compare(existing.strPropName, StringTable.bzt(638455718)) == 0)
                    {
                        found = true;
                        break;
                    }
                }
            }

            if (!found)
            {
                // The placeholder records who changed it and when, but no values: both empty flags
                // and bValuesUnknown are set true.
                ADChangeDetails placeholder = new ADChangeDetails();
                // The key joins DomainName, a fixed separator and ServerName. string.Concat treats
                // a null part as empty, so the key still forms when a name was never parsed.
                placeholder.hWhoChanged[(string.Concat(DomainName, StringTable.bzt(638457612), ServerName))] = ChangeTime;
                placeholder.ww_timespamp = HexTimestamp;
                // Parses the time text again here instead of copying ChangeTime, so both values
                // come from ADSnapshot.ParseDateTime with the same input.
                placeholder.when = ADSnapshot.ParseDateTime(ChangeTimeText);
                placeholder.strPropName = strPropertyName;
                placeholder.strPropName_Full = placeholder.strPropName;
                placeholder.bNewEmpty = placeholder.bOldEmpty
                    = placeholder.bValuesUnknown = true;
                adChangeElem.arrDetails.Add(placeholder);
            }
        }
    }

    /// <summary>
    /// The same test as ContainsValueMatch, with tracing off.
    /// </summary>
    public bool ContainsValue(string property) => ContainsValueMatch(property, false);
    /// <summary>
    /// Returns true at the first value that matches, either by equality (exact, or after
    /// lower-casing both sides with the current culture) or by the fixed alias pairs below. An
    /// empty Values list returns false. A null property throws at ToLower as soon as Values has an
    /// entry.
    /// </summary>
    public bool ContainsValueMatch(string property, bool printUnmatch)
    {
        bool found = false;

        foreach (string strPropertyName in this.Values)
        {
            if ((string.Compare(property, strPropertyName) == 0 || string.Compare(property.ToLower(), strPropertyName.ToLower()) == 0))
            {
                found = true;
                // The trace fires only on a match, with the matched value as its format argument.
                if (printUnmatch)
                    System.Diagnostics.Trace.TraceInformation(StringTable.bzt(638468543), strPropertyName);
                break;
            }

            // Alias rule: a stored value equal to one fixed string matches a property equal to a
            // second fixed string. The lower-cased form of the check also accepts a third fixed
            // string as the property. With the stored value equal to the first string, passing the
            // second string returns true even though the two differ.
            if ((string.Compare(strPropertyName, StringTable.bzt(638455786)) == 0
                && string.Compare(property, StringTable.bzt(638455718)) == 0)
                || (string.Compare(strPropertyName.ToLower(), StringTable.bzt(638455786)) == 0
                && string.Compare(property.ToLower(), StringTable.bzt(638468480)) == 0))
            {
                found = true;
                break;
            }
        }

        return found;
    }
    /// <summary>
    /// Switches this record from Modified to Added only when the other record is a system change
    /// with the same ChangeTimeText. The time strings are compared as text, not as parsed times. A
    /// null argument throws.
    /// </summary>
    public bool UpdateChangeKind(AdChangeRecord s)
    {
        // Worked cases: s.IsSystemChange true, equal time text and this record Modified gives
        // Added and true. The same s with this record already Added, or with s not a system
        // change, gives false and leaves ChangeKind unchanged.
        if (!(s.IsSystemChange && this.ChangeTimeText == s.ChangeTimeText) || this.ChangeKind != ChangeType.Modified)
            return false;

        this.ChangeKind = ChangeType.Added;
        return true;
    }

    /// <summary>
    /// A second entry point for two record shapes: source-kind records and security-descriptor
    /// records. Any other text returns a record with ChangeKind NoData and EventId -1. searchRoot is
    /// used only by the security-descriptor lookup.
    /// </summary>
    public static AdChangeRecord Parse(String rawText, string searchRoot)
    {
        // Both arguments are required, even for a source-kind record that never uses searchRoot.
        if (rawText == null || searchRoot == null) throw new NullReferenceException();

        // The private constructor skips the marker chain, so Source, names and times stay null or
        // zero until a parser sets them.
        AdChangeRecord p = new AdChangeRecord();
        p.RawText = rawText;

        p.Values = new List<String>();


        p.ChangeKind = ChangeType.NoData;
        p.EventId = -1;


        // The same first test as the public constructor. Only when it fails is the descriptor
        // marker tried; any other text falls through unparsed.
        if (p.RawText.Contains(StringTable.bzt(638468410)))
        {
            p.ParseSourceKind();
        }
        else if (p.RawText.Contains(StringTable.bzt(638468372)))
        {
            p.ParseSecurityDescriptorJob(searchRoot);
        }
        return p;
    }

    #region Parse Methods

    /// <summary>
    /// Reads the usual id, timestamp and time keys, then fills AttributeName, ObjectClass,
    /// ObjectName, ServerName, DomainName and the distinguished name. It neither records the pair
    /// line nor calls parseDomainNC, so DomainName is kept as written.
    /// </summary>
    private void ParseModifiedWithDnJob()
    {
        // The separator string splits lines. Empty pieces are skipped below.
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);
        // Set before the loop, so even text with no usable lines leaves the record Modified.
        this.ChangeKind = ChangeType.Modified;

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                // A line is used only if it splits into exactly two parts. A value that itself
                // contains the separator makes the whole line be ignored.
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        // A value that is not a 32-bit integer makes Convert.ToInt32 throw, and
                        // nothing here catches it, so the exception leaves the constructor. The
                        // same holds for the id line in every parser that converts it.
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        // When the marker sits at index 1 or later, ObjectName becomes the text
                        // between index 2 and the marker. For a 10-character value with the marker
                        // at index 7, that is the 5 characters from index 2. A marker at index 1
                        // gives an empty name; a missing marker, or one at index 0, keeps the
                        // whole value.
                        int pos = elms[1].IndexOf(StringTable.bzt(638470982));
                        if (pos > 0)
                        {
                            if (pos - 2 >= 0)
                                this.ObjectName = elms[1].Substring(2, pos - 2);
                            else
                                this.ObjectName = string.Empty;
                        }
                        else
                            this.ObjectName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470993)) == 0)
                    {
                        this.DomainName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470948)) == 0)
                    {
                        this.distinguishedName = elms[1];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles lines like ParseModifiedWithDnJob, but three keys are shifted. ServerName comes from
    /// a key the other form does not read, the key that gave ServerName there gives DomainName
    /// here, and the one that gave DomainName there gives the distinguished name. Again no pair
    /// line is recorded and parseDomainNC is not called.
    /// </summary>
    private void ParseModifiedWithDn2008Job()
    {
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);
        this.ChangeKind = ChangeType.Modified;

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        // The same extraction as the other DN parser: text between index 2 and the
                        // marker, empty when the marker is at index 1, and the whole value when
                        // the marker is missing.
                        int pos = elms[1].IndexOf(StringTable.bzt(638470982));
                        if (pos > 0)
                        {
                            if (pos - 2 >= 0)
                                this.ObjectName = elms[1].Substring(2, pos - 2);
                            else
                                this.ObjectName = string.Empty;
                        }
                        else
                            this.ObjectName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.DomainName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470993)) == 0)
                    {
                        this.distinguishedName = elms[1];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads only the id, timestamp, time, server and domain keys and sets no ChangeKind, so the
    /// record stays NoData. It records the pair line but never calls parseDomainNC, so the pair has
    /// no effect on DomainName here.
    /// </summary>
    private void ParseServerDomainJob()
    {
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        this.DomainName = elms[1];
                    }
                    // Called for every two-part line. It acts only on the pair key and ignores all
                    // other lines.
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Differs from ParseServerDomainJob only in the server and domain keys, which here are the
    /// same keys ParseModified2003Job uses for server and domain.
    /// </summary>
    private void ParseServerDomainExtJob()
    {
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.DomainName = elms[1];
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// The keys for object, server, domain, operation and name switch to an alternate set once
    /// EventId, as text, equals a fixed string. Lines read before the id line use the defaults,
    /// because EventId is still -1. The operation line sets ChangeKind, and the values and name
    /// lines only act for the kind they test, so the operation line must come before them.
    /// </summary>
    private void ParseDirectoryChangeJob()
    {
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                        this.EventId = Convert.ToInt32(elms[1]);
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }

                    // Default key for the object line, replaced by the alternate key when EventId
                    // matches. The same EventId test is repeated for each key below.
                    string objectKey = StringTable.bzt(638470975);
                    if (this.EventId.ToString() == StringTable.bzt(638470962))
                        objectKey = StringTable.bzt(638471027);
                    if (elms[0].CompareTo(objectKey) == 0)
                    {
                        // Object names take the text between index 2 and the marker. A value
                        // without the marker gives an empty name, because IndexOf returns -1 and
                        // -1 minus 2 is negative.
                        if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                            this.ObjectName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                        else
                            this.ObjectName = string.Empty;
                    }

                    string serverKey = StringTable.bzt(638470916);
                    if (this.EventId.ToString() == StringTable.bzt(638470962))
                        serverKey = StringTable.bzt(638470943);
                    if (elms[0].CompareTo(serverKey) == 0)
                    {
                        this.ServerName = elms[1];
                    }

                    // In the alternate set, the default operation key becomes the domain key, so
                    // the same key means different things depending on EventId.
                    string domainKey = StringTable.bzt(638470930);
                    if (this.EventId.ToString() == StringTable.bzt(638470962))
                        domainKey = StringTable.bzt(638470373);
                    if (elms[0].CompareTo(domainKey) == 0)
                    {
                        this.DomainName = elms[1];
                        // Runs as soon as the domain line is read, so it can only use a pair line
                        // that appeared earlier in the text.
                        parseDomainNC();
                    }

                    string operationKey = StringTable.bzt(638470373);
                    if (this.EventId.ToString() == StringTable.bzt(638470962))
                        operationKey = StringTable.bzt(638470392);
                    if (elms[0].CompareTo(operationKey) == 0)
                    {
                        // Each prefix test runs on its own, so a value starting with more than one
                        // listed prefix ends with the kind set by the last matching test. Two of
                        // the prefixes also append the same fixed name to Values, so those records
                        // carry it even without a values line.
                        if (elms[1].StartsWith(StringTable.bzt(638470387)))
                        {
                            this.ChangeKind = ChangeType.Added;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470336)))
                        {
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470357)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470314)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470335)))
                        {
                            this.ChangeKind = ChangeType.Deleted;
                        }
                        // ModifiedInternal is produced only here and in
                        // ParseDirectoryChangeWithDnJob. The universal-group check below requires
                        // this kind.
                        if (elms[1].StartsWith(StringTable.bzt(638470284)))
                        {
                            this.ChangeKind = ChangeType.ModifiedInternal;
                        }
                    }

                    // This check always uses the default values key, because valuesKey is only
                    // switched after it. It needs at least three parts split by the separator and
                    // looks only at the second part.
                    string valuesKey = StringTable.bzt(638470273);
                    if (elms[0].CompareTo(valuesKey) == 0 && this.ChangeKind == ChangeType.ModifiedInternal)
                    {
                        string[] parts = elms[1].Split(new[] { StringTable.bzt(638470292) }, StringSplitOptions.None);
                        if (parts.Length >= 3)
                        {
                            if (parts[1].IndexOf(StringTable.bzt(638470982)) >= 0)
                            {
                                // The message is the text before the marker in the second part.
                                // For parts like p0, msg followed by the marker, p2, it compares
                                // msg with both stored messages, ignoring case.
                                string message = parts[1].Substring(0, parts[1].IndexOf(StringTable.bzt(638470982)));
                                if (message.Equals(this.universalGroupMessage, StringComparison.OrdinalIgnoreCase)
                                    || message.Equals(this.universalGroupMessageTypo, StringComparison.OrdinalIgnoreCase))
                                {
                                    this.IsSystemChange = true;
                                }
                            }
                        }
                    }

                    // From here valuesKey may switch to the alternate key, which is also the
                    // alternate name key. In that mode one key feeds Values when the kind is
                    // Modified and ObjectName when it is Added.
                    if (this.EventId.ToString() == StringTable.bzt(638470962))
                        valuesKey = StringTable.bzt(638470252);
                    if (elms[0].CompareTo(valuesKey) == 0 && this.ChangeKind == ChangeType.Modified)
                    {
                        string[] parts = elms[1].Split(new[] { StringTable.bzt(638470292) }, StringSplitOptions.None);
                        if (parts.Length >= 3)
                        {
                            // Parts from index 2 on are names. Each one that holds the marker
                            // contributes the text before the marker, resolved through
                            // ChangeImporter.ActiveResolver. For parts a, b, x followed by the
                            // marker, and y, only the resolved x is added; a resolution that
                            // returns null or empty adds nothing.
                            for (int index = 2; index < parts.Length; index++)
                            {
                                if (parts[index].IndexOf(StringTable.bzt(638470982)) >= 0)
                                {
                                    string name = parts[index].Substring(0, parts[index].IndexOf(StringTable.bzt(638470982)));
                                    string resolved = ChangeImporter.ActiveResolver.ResolveClassName(name);
                                    if (!string.IsNullOrEmpty(resolved))
                                        this.Values.Add(resolved);
                                }
                            }
                        }
                    }

                    string nameKey = StringTable.bzt(638470247);
                    if (this.EventId.ToString() == StringTable.bzt(638470962))
                        nameKey = StringTable.bzt(638470252);
                    if (elms[0].CompareTo(nameKey) == 0 && this.ChangeKind == ChangeType.Added)
                    {
                        // Added names drop the first two characters and the last one, so a
                        // 10-character value gives the 7 characters from index 2. A value of 3
                        // characters or fewer gives an empty name.
                        if (elms[1].Length - 3 > 0)
                            this.ObjectName = elms[1].Substring(2, elms[1].Length - 3);
                        else
                            this.ObjectName = string.Empty;
                    }

                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Replaces DomainName and ServerName with the two halves of the recorded pair. This happens
    /// only when a pair was recorded and DomainName equals a fixed string, ignoring case. A pair of
    /// D1\S1 gives DomainName D1 and ServerName S1.
    /// </summary>
    private void parseDomainNC()
    {
        if (!string.IsNullOrEmpty(this.domainServerPair) && !string.IsNullOrEmpty(this.DomainName)
            && this.DomainName.Equals(StringTable.bzt(638470266), StringComparison.CurrentCultureIgnoreCase))
        {
            // Splits on the backslash only, and the halves are used without trimming. D1\S1\X
            // splits into three parts, so nothing changes.
            string[] parts = this.domainServerPair.Split(new char[] { '\\' });
            if (parts != null && parts.Length == 2)
            {
                this.DomainName = parts[0];
                this.ServerName = parts[1];
            }
        }
    }

    /// <summary>
    /// Records the value of the pair key. A later pair line overwrites an earlier one.
    /// </summary>
    private void ReadDomainServerPair(string[] elms)
    {
        if (elms[0].CompareTo(StringTable.bzt(638470258)) == 0)
            this.domainServerPair = elms[1];
    }

    /// <summary>
    /// On the id line it writes EventId 4662 and Source 2008 without reading the value, which is
    /// one of the pairings Matches looks for. It reads the operation from a key other than
    /// ParseDirectoryChangeJob's default, has no ModifiedInternal prefix, and never fills Values
    /// from a values line.
    /// </summary>
    private void ParseObjectAccess4662Job()
    {
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        // Each id line creates a fresh SourceKind, replacing the one the
                        // constructor stored.
                        this.EventId = 4662;
                        this.Source = new AdChangeRecord.SourceKind(2008);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470273)) == 0)
                    {
                        // ResourceName is the text after the first separator up to the marker.
                        // With the separator at index 3 and the marker at index 10, start is 4 and
                        // the length is 6. A missing separator makes start 0, and the name is only
                        // taken when the marker is at index 2 or later.
                        int start = elms[1].IndexOf(StringTable.bzt(638470292)) + 1;
                        int end = elms[1].IndexOf(StringTable.bzt(638470982));
                        if (end - 2 >= 0)
                            this.ResourceName = elms[1].Substring(start, end - start);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470930)) == 0)
                    {
                        if (elms[1].StartsWith(StringTable.bzt(638470387)))
                        {
                            this.ChangeKind = ChangeType.Added;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470336)))
                        {
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470357)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470314)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470335)))
                        {
                            this.ChangeKind = ChangeType.Deleted;
                        }
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Reads the descriptor form. The GUID lookup and the SDDL conversion each run in their own try
    /// block, so a failure in either is traced and the loop moves on to the next line.
    /// Convert.ToInt32 on the id line sits outside them.
    /// </summary>
    private void ParseSecurityDescriptorJob(string searchRoot)
    {
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                        this.EventId = Convert.ToInt32(elms[1]);
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        try
                        {
                            // Searches under searchRoot with one parameter taken from the line.
                            // ObjectName is set only when exactly one GUID comes back, so zero or
                            // several results leave it unchanged.
                            Dictionary<string, string> searchParameters = new Dictionary<string, string>();
                            searchParameters.Add(StringTable.bzt(638470213), elms[1]);
                            List<string> guids = LDAPQueries.GetGuidsBySearchParameres(searchRoot, searchParameters);
                            if (guids.Count == 1)
                                this.ObjectName = guids[0];
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceInformation(StringTable.bzt(638470188) + ex.ToString());
                        }
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.DomainName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    // The only key test in the parse methods that ignores case.
                    if (string.Compare(elms[0], StringTable.bzt(638470637), true) == 0)
                    {
                        try
                        {
                            this.SddlText = ConvertHexToSddl(elms[1]);
                            // The readable form is only attempted when DomainName is already
                            // known, so the domain line must come before the descriptor line. The
                            // readable text replaces SddlText only when it is non-empty.
                            if (!string.IsNullOrEmpty(this.SddlText) && !string.IsNullOrEmpty(this.DomainName))
                            {
                                ADChangeSecure changeSecure = new ADChangeSecure();
                                string readable = string.Empty;
                                // Passes null as the first argument, the default ChangeSecurityFor
                                // and false. The result comes back through the ref string.
                                changeSecure.ReturnSecurityChangesObject(null, this.DomainName, this.SddlText, ref readable, default(ChangeSecurityFor), false);
                                if (!string.IsNullOrEmpty(readable))
                                    this.SddlText = readable;
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceInformation(StringTable.bzt(638470626) + ex.ToString());
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns a hex string into bytes, two characters at a time, and reads them as a
    /// RawSecurityDescriptor. Any failure is traced and returns an empty string; this includes a
    /// null input, a non-hex pair or a malformed descriptor.
    /// </summary>
    public static string ConvertHexToSddl(string hex)
    {
        string sddl = string.Empty;
        try
        {
            List<byte> bytes = new List<byte>();
            int index = 0;
            while (index < hex.Length)
            {
                // With an odd length, the last Substring asks for two characters where only one
                // remains and throws, which lands in the catch.
                string pair = hex.Substring(index, 2);
                bytes.Add(byte.Parse(pair, NumberStyles.AllowHexSpecifier));
                index += 2;
            }
            // Parsing starts at byte offset 8, so the first eight bytes, the first 16 hex
            // characters, are not part of the descriptor.
            RawSecurityDescriptor descriptor = new RawSecurityDescriptor(bytes.ToArray(), 8);
            sddl = descriptor.GetSddlForm(AccessControlSections.All);
        }
        catch (Exception ex)
        {
            Trace.TraceInformation(StringTable.bzt(638470611) + ex.ToString());
        }
        return sddl;
    }

    /// <summary>
    /// Works like ParseDirectoryChangeJob, but with fixed keys and a distinguished name line. The
    /// object name can come from three lines, and since each overwrites ObjectName, the last one in
    /// the text wins. The operation line sets ChangeKind, which gates the object name, values and
    /// dumper lines, so it has to come first.
    /// </summary>
    private void ParseDirectoryChangeWithDnJob()
    {
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                        this.distinguishedName = elms[1];
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    // When the record is already Added, this line gives the text between index 2
                    // and the marker. Otherwise it only turns a null ObjectName into empty and
                    // keeps any name set before.
                    if (elms[0].CompareTo(StringTable.bzt(638470392)) == 0)
                    {
                        if (this.ChangeKind == ChangeType.Added)
                        {
                            if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                                this.ObjectName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(this.ObjectName))
                                this.ObjectName = string.Empty;
                        }
                    }
                    // This line always overwrites ObjectName, falling back to empty when the
                    // marker is missing or sits before index 2.
                    if (elms[0].CompareTo(StringTable.bzt(638470948)) == 0)
                    {
                        if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                            this.ObjectName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                        else
                            this.ObjectName = string.Empty;
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470930)) == 0)
                    {
                        if (elms[1].StartsWith(StringTable.bzt(638470387)))
                        {
                            this.ChangeKind = ChangeType.Added;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470336)))
                        {
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470357)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470314)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470335)))
                        {
                            this.ChangeKind = ChangeType.Deleted;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470284)))
                        {
                            this.ChangeKind = ChangeType.ModifiedInternal;
                        }
                    }

                    // One key serves both the universal-group check and the class-name list here;
                    // ChangeKind decides which of the two runs.
                    string valuesKey = StringTable.bzt(638470373);
                    if (elms[0].CompareTo(valuesKey) == 0 && this.ChangeKind == ChangeType.ModifiedInternal)
                    {
                        string[] parts = elms[1].Split(new[] { StringTable.bzt(638470292) }, StringSplitOptions.None);
                        if (parts.Length >= 3)
                        {
                            if (parts[1].IndexOf(StringTable.bzt(638470982)) >= 0)
                            {
                                string message = parts[1].Substring(0, parts[1].IndexOf(StringTable.bzt(638470982)));
                                if (message.Equals(this.universalGroupMessage, StringComparison.OrdinalIgnoreCase)
                                    || message.Equals(this.universalGroupMessageTypo, StringComparison.OrdinalIgnoreCase))
                                {
                                    this.IsSystemChange = true;
                                }
                            }
                        }
                    }
                    if (elms[0].CompareTo(valuesKey) == 0 && this.ChangeKind == ChangeType.Modified)
                    {
                        string[] parts = elms[1].Split(new[] { StringTable.bzt(638470292) }, StringSplitOptions.None);
                        if (parts.Length >= 3)
                        {
                            for (int index = 2; index < parts.Length; index++)
                            {
                                if (parts[index].IndexOf(StringTable.bzt(638470982)) >= 0)
                                {
                                    string name = parts[index].Substring(0, parts[index].IndexOf(StringTable.bzt(638470982)));
                                    string resolved = ChangeImporter.ActiveResolver.ResolveClassName(name);
                                    if (!string.IsNullOrEmpty(resolved))
                                        this.Values.Add(resolved);
                                }
                            }
                        }
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470273)) == 0 && this.ChangeKind == ChangeType.Added)
                    {
                        // The dumper is created once per record and reused. ConvertName writes its
                        // result straight into ObjectName, replacing any name from earlier lines.
                        if (this.dumper == null)
                            this.dumper = ADSnapshot.CreateADDumper();
                        this.dumper.ConvertName(elms[1], out this.ObjectName);
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Sets Modified, then reads the id, timestamp, time, attribute, class, object, server and
    /// domain keys. It records the pair line, so parseDomainNC can use a pair that came before the
    /// domain line. ObjectName uses the index-2-to-marker rule and is empty without the marker.
    /// </summary>
    private void ParseModified2003Job()
    {
        this.ChangeKind = ChangeType.Modified;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                            this.ObjectName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                        else
                            this.ObjectName = string.Empty;
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same id, timestamp, time, attribute and class keys as the 2003 form, but ObjectName
    /// is the raw value. The key that gives DomainName in the 2003 form gives ServerName here, and
    /// the domain comes from yet another key.
    /// </summary>
    private void ParseModified2008Job()
    {
        this.ChangeKind = ChangeType.Modified;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        this.ObjectName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470993)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Reads the operation from its own key, where one extra prefix also means Deleted. When the
    /// kind is Modified, it collects resolved class names from a values line. ResourceName comes
    /// from the class key, trimmed like object names.
    /// </summary>
    private void ParseObjectChangeJob()
    {
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                        // Code 0 here replaces the source the constructor stored. Matches needs a
                        // code above 0 for its ResourceName rule, so these records are matched by
                        // GUID even when ResourceName was found.
                        this.Source = new AdChangeRecord.SourceKind(0);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                            this.ObjectName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                        else
                            this.ObjectName = string.Empty;
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        // ResourceName is only set when the marker is at index 2 or later;
                        // otherwise it keeps its earlier value.
                        if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                            this.ResourceName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470943)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470373)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470392)) == 0)
                    {
                        if (elms[1].StartsWith(StringTable.bzt(638470387)))
                        {
                            this.ChangeKind = ChangeType.Added;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470336)))
                        {
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470357)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470314)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470335)))
                        {
                            this.ChangeKind = ChangeType.Deleted;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470537)))
                        {
                            this.ChangeKind = ChangeType.Deleted;
                        }
                    }
                    // The values line only counts when the operation line has already made the
                    // record Modified.
                    if (elms[0].CompareTo(StringTable.bzt(638470252)) == 0 && this.ChangeKind == ChangeType.Modified)
                    {
                        string[] parts = elms[1].Split(new[] { StringTable.bzt(638470292) }, StringSplitOptions.None);
                        if (parts.Length >= 3)
                        {
                            for (int index = 2; index < parts.Length; index++)
                            {
                                if (parts[index].IndexOf(StringTable.bzt(638470982)) >= 0)
                                {
                                    string name = parts[index].Substring(0, parts[index].IndexOf(StringTable.bzt(638470982)));
                                    string resolved = ChangeImporter.ActiveResolver.ResolveClassName(name);
                                    if (!string.IsNullOrEmpty(resolved))
                                        this.Values.Add(resolved);
                                }
                            }
                        }
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Expects Source to be non-null. The constructor only calls this method when Source.Code is
    /// 2000, and it gives the record its own source with code 2001, leaving the given one as it is.
    /// </summary>
    private void ParseObjectAccess565Job()
    {
        // Unlike ParseObjectChangeJob, the values key feeds ResourceName instead of Values, and
        // the object key feeds ObjectClass. The operation prefixes, including the extra Deleted
        // one, are the same.
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        // The id line's value is not read: EventId becomes 565 and Source code
                        // 2001, the pairing Matches looks for.
                        this.EventId = 565;
                        this.Source = new AdChangeRecord.SourceKind(2001);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    // ResourceName is cut as in the 4662 parser: after the first separator and up
                    // to the marker, and only when the marker is at index 2 or later.
                    if (elms[0].CompareTo(StringTable.bzt(638470252)) == 0)
                    {
                        int start = elms[1].IndexOf(StringTable.bzt(638470292)) + 1;
                        int end = elms[1].IndexOf(StringTable.bzt(638470982));
                        if (end - 2 >= 0)
                            this.ResourceName = elms[1].Substring(start, end - start);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470943)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470373)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470392)) == 0)
                    {
                        if (elms[1].StartsWith(StringTable.bzt(638470387)))
                        {
                            this.ChangeKind = ChangeType.Added;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470336)))
                        {
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470357)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470314)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470335)))
                        {
                            this.ChangeKind = ChangeType.Deleted;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470537)))
                        {
                            this.ChangeKind = ChangeType.Deleted;
                        }
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Follows the 565 parser but writes EventId 566 with Source code 2003 and shifts its keys.
    /// ResourceName, ServerName, DomainName and the operation each come from different keys. It
    /// also resolves class names into Values when the record is Modified.
    /// </summary>
    private void ParseObjectAccess566Job()
    {
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = 566;
                        this.Source = new AdChangeRecord.SourceKind(2003);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470558)) == 0)
                    {
                        int start = elms[1].IndexOf(StringTable.bzt(638470292)) + 1;
                        int end = elms[1].IndexOf(StringTable.bzt(638470982));
                        if (end - 2 >= 0)
                            this.ResourceName = elms[1].Substring(start, end - start);
                    }
                    // In this form, the key that the 565 parser uses for the domain gives
                    // ServerName instead.
                    if (elms[0].CompareTo(StringTable.bzt(638470373)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470273)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470247)) == 0)
                    {
                        if (elms[1].StartsWith(StringTable.bzt(638470387)))
                        {
                            this.ChangeKind = ChangeType.Added;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470336)))
                        {
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470357)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470314)))
                        {
                            this.Values.Add(StringTable.bzt(638455536));
                            this.ChangeKind = ChangeType.Modified;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470335)))
                        {
                            this.ChangeKind = ChangeType.Deleted;
                        }
                        if (elms[1].StartsWith(StringTable.bzt(638470537)))
                        {
                            this.ChangeKind = ChangeType.Deleted;
                        }
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470252)) == 0 && this.ChangeKind == ChangeType.Modified)
                    {
                        string[] parts = elms[1].Split(new[] { StringTable.bzt(638470292) }, StringSplitOptions.None);
                        if (parts.Length >= 3)
                        {
                            for (int index = 2; index < parts.Length; index++)
                            {
                                if (parts[index].IndexOf(StringTable.bzt(638470982)) >= 0)
                                {
                                    string name = parts[index].Substring(0, parts[index].IndexOf(StringTable.bzt(638470982)));
                                    string resolved = ChangeImporter.ActiveResolver.ResolveClassName(name);
                                    if (!string.IsNullOrEmpty(resolved))
                                        this.Values.Add(resolved);
                                }
                            }
                        }
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Sets Modified and fills AttributeName from its own line or, failing that, from a fallback
    /// line. It neither records the pair line nor touches Values, so parseDomainNC cannot change
    /// DomainName here.
    /// </summary>
    private void ParseAttributeChange2003Job()
    {
        this.ChangeKind = ChangeType.Modified;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                        this.EventId = Convert.ToInt32(elms[1]);
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                        // The name is unescaped and kept only if it contains a fixed marker.
                        // Otherwise it is emptied, so the fallback line can supply one.
                        if (!string.IsNullOrEmpty(this.AttributeName))
                        {
                            this.AttributeName = AD_Utils.UnescapeString(this.AttributeName);
                            if (!string.IsNullOrEmpty(this.AttributeName) && !this.AttributeName.Contains(StringTable.bzt(638460886)))
                                this.AttributeName = string.Empty;
                        }
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        // The fallback only fills an empty name, and only lasts if it comes after
                        // the attribute line, because a later attribute line overwrites it. It
                        // takes the text between index 2 and the marker.
                        if (string.IsNullOrEmpty(this.AttributeName))
                        {
                            if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                                this.AttributeName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                            else
                                this.AttributeName = string.Empty;
                        }
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                            this.ObjectName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                        else
                            this.ObjectName = string.Empty;
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470993)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470948)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same flow as the 2003 form, except that the fallback takes the raw value and the object,
    /// server and domain come from different keys, with ObjectName kept raw.
    /// </summary>
    private void ParseAttributeChange2008Job()
    {
        this.ChangeKind = ChangeType.Modified;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                        if (!string.IsNullOrEmpty(this.AttributeName))
                        {
                            this.AttributeName = AD_Utils.UnescapeString(this.AttributeName);
                            if (!string.IsNullOrEmpty(this.AttributeName) && !this.AttributeName.Contains(StringTable.bzt(638460886)))
                                this.AttributeName = string.Empty;
                        }
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        // The raw value is used as it stands, with no trimming around the marker.
                        if (string.IsNullOrEmpty(this.AttributeName))
                            this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.ObjectName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470948)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470545)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets Added and reads the usual keys. No pair line is recorded, so parseDomainNC has no pair
    /// to use.
    /// </summary>
    private void ParseAccountAdded2003Job()
    {
        this.ChangeKind = ChangeType.Added;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ObjectClass = elms[1];
                        // The detail copy depends on EventId already being 644, so the id line
                        // must come before the class line; otherwise detail stays empty.
                        if (this.EventId == 644)
                        {
                            this.detail = elms[1];
                        }
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                            this.ObjectName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                        else
                            this.ObjectName = string.Empty;
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works like the 2003 form, but ObjectName is the raw value, the server and domain keys are
    /// those ParseModified2008Job uses, and detail is captured for EventId 4740.
    /// </summary>
    private void ParseAccountAdded2008Job()
    {
        this.ChangeKind = ChangeType.Added;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ObjectClass = elms[1];
                        // The same ordering rule applies: the id line must already have set
                        // EventId to 4740 when the class line is read.
                        if (this.EventId == 4740)
                        {
                            this.detail = elms[1];
                        }
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        this.ObjectName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470993)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles keys exactly like ParseAccountAdded2003Job, except that ChangeKind is Deleted and no
    /// detail is captured.
    /// </summary>
    private void ParseAccountDeleted2003Job()
    {
        this.ChangeKind = ChangeType.Deleted;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                            this.ObjectName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                        else
                            this.ObjectName = string.Empty;
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses ParseAccountAdded2008Job's keys, with ChangeKind Deleted and no detail.
    /// </summary>
    private void ParseAccountDeleted2008Job()
    {
        this.ChangeKind = ChangeType.Deleted;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        this.ObjectName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470993)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets Modified. The object name comes from its key, trimmed between index 2 and the marker.
    /// It records the pair line, so parseDomainNC on the domain line can use a pair seen earlier.
    /// </summary>
    private void ParseObjectModified2003Job()
    {
        this.ChangeKind = ChangeType.Modified;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                    {
                        if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                            this.ObjectName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                        else
                            this.ObjectName = string.Empty;
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470993)) == 0)
                    {
                        this.DomainName = elms[1];
                        parseDomainNC();
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Like the 2003 form, but the object name is the raw value and DomainName is kept as written.
    /// parseDomainNC is not called, although the pair line is still recorded.
    /// </summary>
    private void ParseObjectModified2008Job()
    {
        this.ChangeKind = ChangeType.Modified;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471032)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                    {
                        this.ObjectName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470993)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470948)) == 0)
                    {
                        this.DomainName = elms[1];
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Same as ParseObjectModified2003Job, except that ObjectClass comes from a different key and
    /// parseDomainNC is not called.
    /// </summary>
    private void ParseClassModified2003Job()
    {
        this.ChangeKind = ChangeType.Modified;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                    {
                        if (elms[1].IndexOf(StringTable.bzt(638470982)) - 2 >= 0)
                            this.ObjectName = elms[1].Substring(2, elms[1].IndexOf(StringTable.bzt(638470982)) - 2);
                        else
                            this.ObjectName = string.Empty;
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471006)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470993)) == 0)
                    {
                        this.DomainName = elms[1];
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Differs from ParseObjectModified2008Job only in the key for ObjectClass.
    /// </summary>
    private void ParseClassModified2008Job()
    {
        this.ChangeKind = ChangeType.Modified;
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638471041)) == 0)
                    {
                        this.EventId = Convert.ToInt32(elms[1]);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471066)) == 0)
                    {
                        int.TryParse(elms[1], NumberStyles.AllowHexSpecifier, null, out this.HexTimestamp);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471020)) == 0)
                    {
                        this.ChangeTimeText = elms[1];
                        this.ChangeTime = ADSnapshot.ParseDateTime(this.ChangeTimeText);
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471013)) == 0)
                    {
                        this.AttributeName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638471027)) == 0)
                    {
                        this.ObjectClass = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470975)) == 0)
                    {
                        this.ObjectName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470993)) == 0)
                    {
                        this.ServerName = elms[1];
                    }
                    if (elms[0].CompareTo(StringTable.bzt(638470948)) == 0)
                    {
                        this.DomainName = elms[1];
                    }
                    ReadDomainServerPair(elms);
                }
            }
        }
    }

    /// <summary>
    /// Reads only the source line and ignores every other line, so EventId stays -1 and ChangeKind
    /// stays NoData.
    /// </summary>
    private void ParseSourceKind()
    {
        string[] strLNArray = this.RawText.Split(new[] { StringTable.bzt(638471089) }, StringSplitOptions.None);

        foreach (string strLN in strLNArray)
        {
            if (strLN.Length > 0)
            {
                string[] elms = strLN.Split(new[] { StringTable.bzt(638471049) }, StringSplitOptions.None);
                if (elms.Length == 2)
                {
                    if (elms[0].CompareTo(StringTable.bzt(638470500)) == 0)
                    {
                        int code = 0;
                        // TryParse leaves code 0 for text that is not a decimal integer. A new
                        // SourceKind is made for every source line, so the last one wins.
                        int.TryParse(elms[1], out code);
                        this.Source = new AdChangeRecord.SourceKind(code);
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Returns a CompareTo result, where 0 means the record matches the element. Any exception is
    /// traced and gives -1. Three rules apply in order: a path comparison for Added 4662 records
    /// without a GUID-like name, a class-name comparison when ResourceName and a positive Source
    /// code are present, and otherwise a GUID comparison.
    /// </summary>
    public int Matches(ADChangeElem adChangeElem)
    {
        int lResult;

        try
        {
            if (this.EventId == 4662 && this.ChangeKind == ChangeType.Added && !IsGuidObjectName(this.ObjectName))
            {
                // This branch rewrites adChangeElem.strObjectPath and this.ObjectName in place,
                // lower-cased and unescaped twice. Both the caller's element and this record keep
                // the normalised forms afterwards.
                adChangeElem.strObjectPath = AD_Utils.UnescapeString(AD_Utils.UnescapeString(adChangeElem.strObjectPath.ToLower()));
                if (!string.IsNullOrEmpty(this.ObjectName))
                {
                    this.ObjectName = AD_Utils.UnescapeString(AD_Utils.UnescapeString(this.ObjectName.ToLower()));
                }
                // When ObjectName is null, the path is compared with null, and CompareTo returns a
                // positive value, so there is no match.
                lResult = adChangeElem.strObjectPath.CompareTo(this.ObjectName);
            }
            else if (!string.IsNullOrEmpty(this.ResourceName) && this.Source != null && this.Source.Code > 0)
            {
                // Only these three pairings, each set by one of the object-access parsers, compare
                // the element's type with the resolved class name. A ResourceName with any other
                // pairing takes the next branch.
                if ((this.EventId == 566 && this.Source.Code == 2003) ||
                    (this.EventId == 4662 && this.Source.Code == 2008) ||
                    (this.EventId == 565 && this.Source.Code == 2001))
                {
                    lResult = adChangeElem.strObjectType.ToLower().CompareTo(ChangeImporter.ActiveResolver.ResolveClassName(this.ResourceName).ToLower());
                }
                else
                {
                    // This side ignores the element: it compares the resolved class name with a
                    // fixed string, so the result is the same for every element passed in.
                    lResult = ChangeImporter.ActiveResolver.ResolveClassName(this.ResourceName).ToLower().CompareTo(StringTable.bzt(638470520).ToLower());
                }
            }
            else
            {
                // A null ObjectName or strObjectGuid throws here and ends in the catch with -1.
                lResult = adChangeElem.strObjectGuid.ToLower().CompareTo(this.ObjectName.ToLower());
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(StringTable.bzt(638470472), ex.ToString());
            lResult = -1;
        }

        return lResult;
    }

    /// <summary>
    /// Treats the name as a GUID only when it contains one fixed string, lacks another, and
    /// ObjectName parses with new Guid. The Contains tests use the argument and the parse uses the
    /// field; Matches passes ObjectName, so both see the same string. A null name throws, and
    /// Matches catches that.
    /// </summary>
    private bool IsGuidObjectName(string name)
    {
        if (name.Contains(StringTable.bzt(638470266)) && !name.Contains(StringTable.bzt(638457612)))
        {
            try
            {
                // The Guid constructor throws FormatException for text it cannot read, which the
                // catch turns into false.
                new Guid(this.ObjectName);
                return true;
            }
            catch
            {
                return false;
            }
        }
        return false;
    }
}
