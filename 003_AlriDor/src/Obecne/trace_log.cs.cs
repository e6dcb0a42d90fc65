/*
 * Parses a text trace log into four linked record lists and aggregates them into DataTables of
 * timing figures. Input is cut into request blocks at each Application_BeginRequest line. Each
 * block has its data payload lines removed and becomes a request_log_line. The block is then
 * searched for postback spans, for event spans inside each postback, and for SQL command spans at
 * every level. Each record carries the ids of its enclosing request, postback and event, and one
 * shared ParseState numbers records in the order they are found. FullList joins the four lists
 * into one flat cached table, and Requests, PostBacks, Events and Commands group it by one level
 * and add database versus non-database time.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Obecne {
    public class trace_log {
        /// <summary>
        /// Buffer size, in characters, for the StreamReader that the Stream constructor opens.
        /// </summary>
        private const int DefaultReaderBufferSize = 65536;
        /// <summary>
        /// Default input limit of 104,857,600 characters. ParseFromReader throws
        /// InvalidOperationException once its running count passes the limit.
        /// </summary>
        private const int DefaultMaxChars = 100 * 1024 * 1024;
        /// <summary>
        /// Every regex built here gets this timeout, so a runaway match throws
        /// RegexMatchTimeoutException after 10 seconds instead of running on.
        /// </summary>
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// SQL command records in discovery order. Each is tagged with its request id and, when it
        /// lies inside them, its postback and event ids.
        /// </summary>
        private readonly List<trace_log_line> _list;
        private readonly List<postback_log_line> _postbacklist;
        private readonly List<event_log_line> _eventlist;
        private readonly List<request_log_line> _requestlist;
        /// <summary>
        /// Lazily built join of all four lists. FullList sets it once under _fullListLock and
        /// reuses it afterwards.
        /// </summary>
        private DataTable _fullList;
        private readonly object _fullListLock = new object();

        /// <summary>
        /// Matches the stamp that opens each log line: a time with up to seven fraction digits, a
        /// number pair and an agenda path without spaces, each followed by a semicolon. Example:
        /// "12:30:45.1234567;5,123;/Page;".
        /// </summary>
        private const string LogStampPrefix = @"\d{2}:\d{2}:\d{2}\.\d{0,7};\d{1,3},\d{0,7};/\S+;";
        /// <summary>
        /// Bare time, used inside the named capture groups below.
        /// </summary>
        private const string TimePattern = @"\d{2}:\d{2}:\d{2}\.\d{0,7}";

        /// <summary>
        /// Non-compiled variant, used where the pattern is built per call, as in getTimeFromBegin.
        /// Singleline lets '.' cross line breaks, which the multi-line span patterns need.
        /// </summary>
        private static Regex CreateRegex(string pattern)
        {
            return CreateRegex(pattern, RegexOptions.None);
        }

        private static Regex CreateRegex(string pattern, RegexOptions additionalOptions)
        {
            return new Regex(pattern,
                RegexOptions.Singleline | RegexOptions.CultureInvariant | additionalOptions,
                RegexTimeout);
        }

        /// <summary>
        /// Compiled variant for the static patterns below, which are reused for every line or
        /// block.
        /// </summary>
        private static Regex CreateCompiledRegex(string pattern)
        {
            return CreateCompiledRegex(pattern, RegexOptions.None);
        }

        private static Regex CreateCompiledRegex(string pattern, RegexOptions additionalOptions)
        {
            return new Regex(pattern,
                RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant | additionalOptions,
                RegexTimeout);
        }

        /// <summary>
        /// Anchored at the start of the line. ParseFromReader tests each raw line with it to decide
        /// where a new request block starts.
        /// </summary>
        private static readonly Regex BeginRequestLineRegex = CreateCompiledRegex("^" + LogStampPrefix + @"Application_BeginRequest");

        /// <summary>
        /// Marks the line that ends a data payload in RemoveDataPayloads; that line itself is kept.
        /// </summary>
        private static readonly Regex DataEndLineRegex = CreateCompiledRegex("^" + LogStampPrefix + @"(Execute SQL Command Again|SQL Command End)");

        /// <summary>
        /// Matches one postback from an OnPreInit start to the next OnUnload end. The tempered
        /// token forbids another OnPreInit start inside the match, so when starts repeat, the match
        /// begins at the last one before the end.
        /// </summary>
        private static readonly Regex PostbackPreInitRegex = CreateCompiledRegex(
            LogStampPrefix + @"TPage value=OnPreInit\(EventArgs\) start(?:(?!TPage value=OnPreInit\(EventArgs\) start).)*?TPage value=OnUnload\(EventArgs\) end");

        /// <summary>
        /// Postback span for blocks without OnPreInit: from an OnInit start to an
        /// OnPreRenderComplete end, with the same rule against a second start inside.
        /// </summary>
        private static readonly Regex PostbackInitRegex = CreateCompiledRegex(
            LogStampPrefix + @"TPage value=OnInit\(EventArgs\) start(?:(?!TPage value=OnInit\(EventArgs\) start).)*?TPage value=OnPreRenderComplete\(EventArgs e\) end");

        /// <summary>
        /// Matches any TPage handler from its start to the nearest following end of any handler,
        /// with no other start in between. For nested handlers, only the innermost span matches,
        /// and the outer handler yields no match.
        /// </summary>
        private static readonly Regex EventRegex = CreateCompiledRegex(
            LogStampPrefix + @"TPage value=[a-zA-Z_]+\([^()]*\) start(?:(?!TPage value=[a-zA-Z_]+\([^()]*\) start).)*?TPage value=[a-zA-Z_]+\([^()]*\) end");

        /// <summary>
        /// Matches one SQL command from its stamped "Execute SQL Command (" line to the next "SQL
        /// Command End". A match never spans a second command start.
        /// </summary>
        private static readonly Regex SqlCommandRegex = CreateCompiledRegex(
            LogStampPrefix + @"Execute SQL Command \((?:(?!Execute SQL Command \().)*?SQL Command End");

        /// <summary>
        /// Captures the agenda path from the first stamp found. getAgenda uses it for every record
        /// type.
        /// </summary>
        private static readonly Regex AgendaRegex = CreateCompiledRegex(
            TimePattern + @";\d{1,3},\d{1,7};(?<agenda>/\S+)(?=;)");

        /// <summary>
        /// Captures the handler signature, such as OnLoad(EventArgs), from the first stamped TPage
        /// start line.
        /// </summary>
        private static readonly Regex EventTypeRegex = CreateCompiledRegex(
            TimePattern + @";\d{1,3},\d{1,7};/\S+;TPage value=(?<event>[a-zA-Z_]+\([^()]*\))(?= start)");

        /// <summary>
        /// Reads the summary line that ends with Application_EndRequest. It captures start and end
        /// times, method, path, request content type and length, and response content type,
        /// separated by ';' and ';;'. The content types may be empty but cannot contain ';;'.
        /// </summary>
        private static readonly Regex RequestSummaryRegex = CreateCompiledRegex(
            LogStampPrefix + @"(?<start>\d{2}:\d{2}:\d{2}\.\d{0,7});(?<end>\d{2}:\d{2}:\d{2}\.\d{0,7});(?<method>[A-Z]+);(?<path>/\S+);;(?<contentType>(?:(?!;;).)*);;(?<contentLength>\d+);;(?<responseContentType>(?:(?!;;).)*);;Application_EndRequest");

        /// <summary>
        /// This and the next four time patterns each take the first time after their label within
        /// one command span. GetTime parses their "time" group.
        /// </summary>
        private static readonly Regex SqlCommandStartTimeRegex = CreateCompiledRegex(
            @"Execute SQL Command \(\w+\):\s(?<time>" + TimePattern + ")");

        private static readonly Regex ServerCallbackTimeRegex = CreateCompiledRegex(
            @"Server CallBack:\s(?<time>" + TimePattern + ")");

        private static readonly Regex DataLoadedTimeRegex = CreateCompiledRegex(
            @"Data Loaded:\s(?<time>" + TimePattern + ")");

        private static readonly Regex ExecuteAgainTimeRegex = CreateCompiledRegex(
            @"Execute SQL Command Again:\s(?<time>" + TimePattern + ")");

        private static readonly Regex ServerCallbackAgainTimeRegex = CreateCompiledRegex(
            @"Server CallBack Again:\s(?<time>" + TimePattern + ")");

        /// <summary>
        /// The command text runs only to the end of its line, so only its first line is captured.
        /// </summary>
        private static readonly Regex CommandTextRegex = CreateCompiledRegex(
            @"Command Text:\s(?<command>[^\r\n]*)");

        /// <summary>
        /// The word in parentheses after "Execute SQL Command", which is stored as Typ.
        /// </summary>
        private static readonly Regex CommandTypeInTraceRegex = CreateCompiledRegex(
            @"Execute SQL Command \((?<type>\w+)");

        /// <summary>
        /// Case-insensitively finds a string or integer literal after a comparison operator, or the
        /// upper bound of a BETWEEN. trace_log_line replaces each match with its prefix, so
        /// commands that differ only in these values get the same Command. Example: "id = 5"
        /// becomes "id = ".
        /// </summary>
        private static readonly Regex SqlValueMaskRegex = CreateCompiledRegex(
            @"(?<prefix>(?:=|<>|>=|<=|<|>|\bbetween\b\s*(?:'[^']*'|\d+)\s+\band\b)\s*)(?<value>'[^']*'|\d+)",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// First word of the masked command, matched only when whitespace follows it.
        /// </summary>
        private static readonly Regex SqlCommandTypeRegex = CreateCompiledRegex(
            @"^\s*(?<type>\w+)(?=\s+)");

        /// <summary>
        /// Captures the list after FROM, JOIN, UPDATE or INTO, up to a following keyword, a '(' or
        /// the end of the text. getTables splits the captured list on commas.
        /// </summary>
        private static readonly Regex TableNamesRegex = CreateCompiledRegex(
            @"\b(?:from|join|update|into)\s+(?<tables>(?:(?!\bfrom\b|\bjoin\b|\bupdate\b|\bleft\b|\bwhere\b|\bon\b|\bset\b|\binto\b|\bouter\b|\binner\b|\().)*)(?=\bouter\b|\binner\b|\bleft\b|\bwhere\b|\bon\b|\bset\b|\s*\(|\s*$)",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Takes the first word of each comma-separated table entry.
        /// </summary>
        private static readonly Regex WordRegex = CreateCompiledRegex(@"\w+");

        /// <summary>
        /// Running counters shared by every block of one parse. Order values therefore keep
        /// increasing across requests instead of restarting for each block.
        /// </summary>
        private sealed class ParseState {
            public int RequestOrder;
            public int PostbackOrder;
            public int EventOrder;
            public int CommandOrder;
        }

        /// <summary>
        /// Null input is parsed as empty text, which gives empty lists.
        /// </summary>
        public trace_log(string loginput) {
            _list = new List<trace_log_line>();
            _postbacklist = new List<postback_log_line>();
            _eventlist = new List<event_log_line>();
            _requestlist = new List<request_log_line>();

            ParseFromText(loginput ?? string.Empty, DefaultMaxChars);
        }

        /// <summary>
        /// Uses UTF-8 and the default character limit.
        /// </summary>
        public trace_log(Stream stream)
            : this(stream, Encoding.UTF8, DefaultMaxChars) {
        }

        /// <summary>
        /// A seekable stream is rewound before reading; a non-seekable one is read from its current
        /// position.
        /// </summary>
        public trace_log(Stream stream, Encoding encoding, int maxChars) {
            if (stream == null) {
                throw new ArgumentNullException(nameof(stream));
            }

            _list = new List<trace_log_line>();
            _postbacklist = new List<postback_log_line>();
            _eventlist = new List<event_log_line>();
            _requestlist = new List<request_log_line>();

            if (stream.CanSeek) {
                stream.Position = 0;
            }

            // BOM detection is on and leaveOpen is true, so disposing this reader leaves the
            // caller's stream open.
            using (var reader = new StreamReader(stream, encoding ?? Encoding.UTF8, true, DefaultReaderBufferSize, true)) {
                ParseFromReader(reader, maxChars);
            }
        }

        public trace_log(TextReader reader)
            : this(reader, DefaultMaxChars) {
        }

        /// <summary>
        /// The reader is read to its end but is not disposed here.
        /// </summary>
        public trace_log(TextReader reader, int maxChars) {
            if (reader == null) {
                throw new ArgumentNullException(nameof(reader));
            }

            _list = new List<trace_log_line>();
            _postbacklist = new List<postback_log_line>();
            _eventlist = new List<event_log_line>();
            _requestlist = new List<request_log_line>();

            ParseFromReader(reader, maxChars);
        }

        /// <summary>
        /// Rejects oversize text before any parsing. The reader loop counts a newline for each
        /// line, so text close to the limit can still be rejected there.
        /// </summary>
        private void ParseFromText(string text, int maxChars) {
            if (text.Length > maxChars) {
                throw new InvalidOperationException("Trace log je příliš velký pro zpracování.");
            }

            using (var reader = new StringReader(text)) {
                ParseFromReader(reader, maxChars);
            }
        }

        /// <summary>
        /// Splits the input into request blocks. Each Application_BeginRequest line flushes the
        /// lines gathered so far and starts a new block. Lines before the first such line form a
        /// block of their own.
        /// </summary>
        private void ParseFromReader(TextReader reader, int maxChars) {
            if (maxChars <= 0) {
                throw new ArgumentOutOfRangeException(nameof(maxChars));
            }

            var state = new ParseState();
            var requestBuilder = new StringBuilder(128 * 1024);
            int totalChars = 0;
            string line;

            while ((line = reader.ReadLine()) != null) {
                // Adds Environment.NewLine's length for each line, whatever the actual line ending
                // was. checked makes an int overflow throw OverflowException instead of wrapping.
                totalChars = checked(totalChars + line.Length + Environment.NewLine.Length);
                if (totalChars > maxChars) {
                    throw new InvalidOperationException("Trace log je příliš velký pro zpracování.");
                }

                // The length check keeps a leading BeginRequest line from flushing an empty block.
                if (BeginRequestLineRegex.IsMatch(line) && requestBuilder.Length > 0) {
                    ParseRequestBlock(requestBuilder.ToString(), state);
                    requestBuilder.Clear();
                }

                requestBuilder.AppendLine(line);
            }

            // The last block has no BeginRequest line after it, so it is flushed here.
            if (requestBuilder.Length > 0) {
                ParseRequestBlock(requestBuilder.ToString(), state);
            }
        }

        /// <summary>
        /// Builds one request record, then walks the block's postback spans from left to right.
        /// Commands before the first postback, between postbacks and after the last get null
        /// postback and event ids. Commands inside a postback are handled by ParsePostbackBlock.
        /// </summary>
        private void ParseRequestBlock(string rawLog, ParseState state) {
            if (string.IsNullOrEmpty(rawLog)) {
                return;
            }

            // Payloads are removed first, so every later regex and the stored request text see the
            // truncated text.
            string log = RemoveDataPayloads(rawLog);
            var requestLine = new request_log_line(state.RequestOrder, log);
            state.RequestOrder++;
            _requestlist.Add(requestLine);

            // A block that mentions OnPreInit anywhere uses the OnPreInit to OnUnload span for all
            // its postbacks, and otherwise OnInit to OnPreRenderComplete. The same flag chooses
            // the keys that postback_log_line uses to time the span.
            bool containsPreInit = log.IndexOf("OnPreInit", StringComparison.Ordinal) >= 0;
            var postbackRegex = containsPreInit ? PostbackPreInitRegex : PostbackInitRegex;
            int cursor = 0;

            foreach (Match postbackMatch in postbackRegex.Matches(log)) {
                // Gap from the end of the previous postback, or the block start, up to this
                // postback.
                AddCommandsInRange(log, cursor, postbackMatch.Index - cursor, state, null, null, requestLine.request_id);

                var postbackLine = new postback_log_line(
                    state.PostbackOrder,
                    postbackMatch.Value,
                    requestLine.request_id,
                    containsPreInit);
                state.PostbackOrder++;
                _postbacklist.Add(postbackLine);
                ParsePostbackBlock(postbackMatch.Value, postbackLine, requestLine.request_id, state);

                // Moves past this postback so its commands are not added again as gap commands.
                cursor = postbackMatch.Index + postbackMatch.Length;
            }

            AddCommandsInRange(log, cursor, log.Length - cursor, state, null, null, requestLine.request_id);
        }

        /// <summary>
        /// Same walk one level down. Gaps between events get only the postback id, and the commands
        /// in an event span get both ids. Event indexes are relative to the postback text, because
        /// matches are searched within it.
        /// </summary>
        private void ParsePostbackBlock(string postbackLog, postback_log_line postbackLine, string requestId, ParseState state) {
            if (string.IsNullOrEmpty(postbackLog)) {
                return;
            }

            int cursor = 0;
            foreach (Match eventMatch in EventRegex.Matches(postbackLog)) {
                AddCommandsInRange(postbackLog, cursor, eventMatch.Index - cursor, state, postbackLine.postback_id, null, requestId);

                var eventLine = new event_log_line(
                    state.EventOrder,
                    eventMatch.Value,
                    postbackLine.postback_id,
                    requestId);
                state.EventOrder++;
                _eventlist.Add(eventLine);

                // Commands inside the event span are tagged with its event_id.
                AddCommandsInRange(postbackLog, eventMatch.Index, eventMatch.Length, state, postbackLine.postback_id, eventLine.event_id, requestId);
                cursor = eventMatch.Index + eventMatch.Length;
            }

            AddCommandsInRange(postbackLog, cursor, postbackLog.Length - cursor, state, postbackLine.postback_id, null, requestId);
        }

        /// <summary>
        /// Drops data payload lines. A line containing ";Data:" is cut just after that marker, and
        /// the following lines are skipped until one matches DataEndLineRegex, which is kept. If no
        /// end line follows, the rest of the text is dropped. Payload text therefore never produces
        /// matches in the span regexes, and each output line ends with Environment.NewLine.
        /// </summary>
        private static string RemoveDataPayloads(string text) {
            if (string.IsNullOrEmpty(text)) {
                return text;
            }

            var builder = new StringBuilder(text.Length);

            using (var reader = new StringReader(text)) {
                bool omitPayload = false;
                string line;

                while ((line = reader.ReadLine()) != null) {
                    if (!omitPayload) {
                        int dataMarkerIndex = line.IndexOf(";Data:", StringComparison.Ordinal);
                        if (dataMarkerIndex >= 0) {
                            builder.AppendLine(line.Substring(0, dataMarkerIndex + ";Data:".Length));
                            omitPayload = true;
                        }
                        else {
                            builder.AppendLine(line);
                        }
                    }
                    else if (DataEndLineRegex.IsMatch(line)) {
                        builder.AppendLine(line);
                        omitPayload = false;
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Adds every SQL command match that lies wholly inside [start, start+length). A match that
        /// starts inside the range but runs past its end is skipped. Empty or out-of-range ranges
        /// add nothing, and the end is clipped to the text length.
        /// </summary>
        private void AddCommandsInRange(string log, int start, int length, ParseState state, string pbId, string evId, string reqId) {
            if (string.IsNullOrEmpty(log) || length <= 0 || start < 0 || start >= log.Length) {
                return;
            }

            int requestedEnd = start + length;
            int end = requestedEnd > log.Length ? log.Length : requestedEnd;

            // Match(log, start) starts scanning at start, and the loop stops at the first match
            // that begins at or after end.
            for (Match match = SqlCommandRegex.Match(log, start);
                match.Success && match.Index < end;
                match = match.NextMatch()) {
                if (match.Index + match.Length > end) {
                    continue;
                }

                // The shared counter gives each command a unique Order that increases in document
                // order.
                var line = new trace_log_line(state.CommandOrder, match.Value, pbId, evId, reqId);
                state.CommandOrder++;
                _list.Add(line);
            }
        }

        /// <summary>
        /// Adds every command match in the text, numbering from poradi and advancing it by the
        /// number added. It does not touch ParseState.
        /// </summary>
        private void getCommandsFromText(string log, ref int poradi, string pb_id, string ev_id, string req_id) {
            if (string.IsNullOrEmpty(log)) {
                return;
            }

            MatchCollection matches = SqlCommandRegex.Matches(log);
            int addedCount = 0;

            foreach (Match match in matches) {
                var line = new trace_log_line(poradi + addedCount, match.Value, pb_id, ev_id, req_id);
                _list.Add(line);
                addedCount++;
            }

            poradi = poradi + addedCount;
        }

        /// <summary>
        /// Returns the live list itself, not a copy.
        /// </summary>
        public List<trace_log_line> List {
            get {
                return _list;
            }
        }

        /// <summary>
        /// Double-checked lazy build: the unlocked read returns the cached table, and the lock
        /// ensures only one thread builds it. The table is built once, so records added later
        /// through List, PostBackList or EventList are not included.
        /// </summary>
        public DataTable FullList {
            get {
                if (_fullList != null) {
                    return _fullList;
                }

                lock (_fullListLock) {
                    if (_fullList == null) {
                        _fullList = BuildFullList();
                    }

                    return _fullList;
                }
            }
        }

        /// <summary>
        /// Flattens all records into one table with one row per command, per command-less event and
        /// per empty request. Each join is a GroupJoin with DefaultIfEmpty, which acts as a left
        /// join, and null keys never match.
        /// </summary>
        private DataTable BuildFullList() {
            // Commands left-joined to their events; commands outside any event get null event
            // columns.
            var commandsWithEvents =
                    from c in _list
                    join te in _eventlist on c.event_id equals te.event_id into tec
                    from e in tec.DefaultIfEmpty()
                    select new {
                        c_Agenda = c?.Agenda,
                        c?.Order,
                        c?.Command,
                        c?.CommandText,
                        c?.Start,
                        c?.CallBack,
                        c?.DataLoaded,
                        c?.SecondCallBack,
                        c?.TotalTime,
                        c?.Table,
                        c?.Typ,
                        e_Agenda = e?.Agenda,
                        e?.EventOrder,
                        e?.EventType,
                        EventTotalTime = e?.TotalTime,
                        event_id = c?.event_id ?? e?.event_id,
                        postback_id = c?.postback_id ?? e?.postback_id,
                        request_id = c?.request_id ?? e?.request_id
                    };

            // Events left-joined to their commands. Union with the previous query compares the
            // anonymous objects by value, so it keeps each shared row once and adds events that
            // have no commands, giving a full outer join. Example: an event with two commands
            // yields the same two rows from each side, and each is kept once.
            var eventsWithCommands =
                    from e in _eventlist
                    join tc in _list on e.event_id equals tc.event_id into ted
                    from c in ted.DefaultIfEmpty()
                    select new {
                        c_Agenda = c?.Agenda,
                        c?.Order,
                        c?.Command,
                        c?.CommandText,
                        c?.Start,
                        c?.CallBack,
                        c?.DataLoaded,
                        c?.SecondCallBack,
                        c?.TotalTime,
                        c?.Table,
                        c?.Typ,
                        e_Agenda = e?.Agenda,
                        e?.EventOrder,
                        e?.EventType,
                        EventTotalTime = e?.TotalTime,
                        event_id = c?.event_id ?? e?.event_id,
                        postback_id = c?.postback_id ?? e?.postback_id,
                        request_id = c?.request_id ?? e?.request_id
                    };

            // Adds postback columns by postback_id. Agenda falls back from the command to the
            // event and then to the postback.
            var withPostbacks =
                    from ce in commandsWithEvents.Union(eventsWithCommands)
                    join tp in _postbacklist on ce.postback_id equals tp.postback_id into tcp
                    from p in tcp.DefaultIfEmpty()
                    select new {
                        Agenda = ce != null ? ce.c_Agenda ?? ce.e_Agenda ?? p?.Agenda : null,
                        ce?.Order,
                        ce?.Command,
                        ce?.CommandText,
                        ce?.Start,
                        ce?.CallBack,
                        ce?.DataLoaded,
                        ce?.SecondCallBack,
                        ce?.TotalTime,
                        ce?.Table,
                        ce?.Typ,
                        ce?.EventOrder,
                        ce?.EventType,
                        ce?.EventTotalTime,
                        PostBackOrder = p?.PostbackOrder,
                        PostBackTotalTime = p?.TotalTime,
                        ce?.event_id,
                        p?.postback_id,
                        request_id = ce?.request_id ?? p?.request_id
                    };

            // Attaches request columns to every command or event row.
            var withRequests =
                    from c in withPostbacks
                    join tr in _requestlist on c.request_id equals tr.request_id into ctr
                    from r in ctr.DefaultIfEmpty()
                    select new {
                        c?.Agenda,
                        c?.Order,
                        c?.Command,
                        c?.CommandText,
                        c?.Start,
                        c?.CallBack,
                        c?.DataLoaded,
                        c?.SecondCallBack,
                        c?.TotalTime,
                        c?.Table,
                        c?.Typ,
                        c?.EventOrder,
                        c?.EventType,
                        c?.EventTotalTime,
                        c?.PostBackOrder,
                        c?.PostBackTotalTime,
                        c?.event_id,
                        c?.postback_id,
                        request_id = c?.request_id ?? r?.request_id,
                        RequestOrder = r?.RequestOrder,
                        RequestTotalTime = r?.TotalTime,
                        r?.Method,
                        r?.Path,
                        r?.ContentType,
                        ContentLength = r?.ContentLength,
                        r?.ResponseContentType
                    };

            // Requests left-joined to those rows, so a request with no commands or events still
            // yields one row holding only its request columns. The union with withRequests drops
            // the rows both queries produce. The casts give both queries the same anonymous type,
            // which Union requires.
            return (from r in _requestlist
                    join tc in withPostbacks on r.request_id equals tc.request_id into ctr
                    from c in ctr.DefaultIfEmpty()
                    select new {
                        c?.Agenda,
                        c?.Order,
                        c?.Command,
                        c?.CommandText,
                        c?.Start,
                        c?.CallBack,
                        c?.DataLoaded,
                        c?.SecondCallBack,
                        c?.TotalTime,
                        c?.Table,
                        c?.Typ,
                        c?.EventOrder,
                        c?.EventType,
                        c?.EventTotalTime,
                        c?.PostBackOrder,
                        c?.PostBackTotalTime,
                        c?.event_id,
                        c?.postback_id,
                        request_id = c?.request_id ?? r.request_id,
                        RequestOrder = (int?)r.RequestOrder,
                        RequestTotalTime = r.TotalTime,
                        r.Method,
                        r.Path,
                        r.ContentType,
                        ContentLength = (long?)r.ContentLength,
                        r.ResponseContentType
                    })
                .Union(withRequests)
                .ToDataTable();
        }

        /// <summary>
        /// Gives one row per distinct set of request columns, ordered by RequestOrder.
        /// RequestDBCommandTime sums TotalTime over the group's rows. The percentages are fractions
        /// and are 0 when the total is 0, and non-DB time is clamped at 0. Example: a total of 1000
        /// and DB time of 250 give 0.25, 750 and 0.75.
        /// </summary>
        public DataTable Requests {
            get {
                return (from r in FullList.AsEnumerable()
                        group r by new {
                            request_id = GetNullOrData.GetString(r["request_id"], true),
                            RequestOrder = GetNullOrData.GetInt32(r["RequestOrder"]),
                            RequestTotalTime = GetNullOrData.GetDouble(r["RequestTotalTime"]),
                            Method = GetNullOrData.GetString(r["Method"], true),
                            Path = GetNullOrData.GetString(r["Path"], true),
                            ContentType = GetNullOrData.GetString(r["ContentType"], true),
                            ContentLength = GetNullOrData.GetInt64(r["ContentLength"]),
                            ResponseContentType = GetNullOrData.GetString(r["ResponseContentType"], true)
                        } into g
                        orderby g.Key.RequestOrder
                        select new {
                            g.Key.request_id,
                            g.Key.RequestOrder,
                            g.Key.RequestTotalTime,
                            g.Key.Method,
                            g.Key.Path,
                            g.Key.ContentType,
                            g.Key.ContentLength,
                            g.Key.ResponseContentType,
                            RequestDBCommandTime = g.Sum(x => GetNullOrData.GetDouble(x["TotalTime"])) ?? 0
                        } into r
                        select new {
                            r.request_id,
                            r.RequestOrder,
                            r.RequestTotalTime,
                            r.Method,
                            r.Path,
                            r.ContentType,
                            r.ContentLength,
                            r.ResponseContentType,
                            r.RequestDBCommandTime,
                            RequestDBPercentage = r.RequestTotalTime == 0 ? 0 : r.RequestDBCommandTime / r.RequestTotalTime,
                            RequestNoDBCommandTime = r.RequestTotalTime - r.RequestDBCommandTime < 0 ? 0 : r.RequestTotalTime - r.RequestDBCommandTime,
                            RequestNoDBPercentage = r.RequestTotalTime == 0 ? 0 : ((r.RequestTotalTime - r.RequestDBCommandTime < 0 ? 0 : r.RequestTotalTime - r.RequestDBCommandTime) / r.RequestTotalTime)
                        }
                        )
                        .ToDataTable();
            }
        }

        /// <summary>
        /// The default "nefiltrovat" keeps all requests; any other value keeps only rows with that
        /// request_id. Rows outside any postback group together under a null PostBackOrder. For
        /// that group, PostBackTotalTime is replaced by its DB time, while the percentages and
        /// non-DB time still use the grouped total, 0 there, so they come out 0.
        /// </summary>
        public DataTable PostBacks(string request_id = "nefiltrovat") {
            return (from l in FullList.AsEnumerable().Where(l => request_id == "nefiltrovat" || GetNullOrData.GetString(l["request_id"]) == request_id)
                    group l by new {
                        Agenda = GetNullOrData.GetString(l["Agenda"], true),
                        PostBackOrder = GetNullOrData.GetInt32(l["PostBackOrder"]),
                        PostBackTotalTime = GetNullOrData.GetDouble(l["PostBackTotalTime"]),
                        postback_id = GetNullOrData.GetString(l["postback_id"], true)
                    } into g
                    orderby g.Key.PostBackOrder
                    select new {
                        g.Key.Agenda,
                        g.Key.PostBackOrder,
                        PostBackTotalTime = g.Key.PostBackTotalTime ?? 0,
                        g.Key.postback_id,
                        PostBackDBCommandTime = g.Sum(x => GetNullOrData.GetDouble(x["TotalTime"])) ?? 0
                    } into r
                    select new {
                        r.Agenda,
                        r.PostBackOrder,
                        PostBackTotalTime = !r.PostBackOrder.HasValue ? r.PostBackDBCommandTime : r.PostBackTotalTime,
                        r.postback_id,    
                        r.PostBackDBCommandTime,
                        PostBackDBCommandPercentage = r.PostBackTotalTime == 0 ? 0 : r.PostBackDBCommandTime / r.PostBackTotalTime,
                        PostBackNoDBCommandTime = r.PostBackTotalTime - r.PostBackDBCommandTime < 0 ? 0 : r.PostBackTotalTime - r.PostBackDBCommandTime,
                        PostBackNoDBCommandPercentage = r.PostBackTotalTime == 0 ? 0 : ((r.PostBackTotalTime - r.PostBackDBCommandTime < 0 ? 0 : r.PostBackTotalTime - r.PostBackDBCommandTime) / r.PostBackTotalTime),
                    }
                    ).ToDataTable();
        }

        /// <summary>
        /// With the default request_id, rows are filtered by postback_id and Agenda and grouped by
        /// them. With an explicit request_id, only that id filters, the agenda and postback_id
        /// arguments are ignored, and the key drops both, with Agenda taken from the group's first
        /// row. Rows outside any event form a null-EventOrder group whose total becomes its DB
        /// time, as in PostBacks.
        /// </summary>
        public DataTable Events(string agenda, string postback_id, string request_id = "nefiltrovat") { 
            return (from l in FullList.AsEnumerable().Where(l => request_id == "nefiltrovat" ? (GetNullOrData.GetString(l["postback_id"]) == postback_id && GetNullOrData.GetString(l["Agenda"]) == agenda) : GetNullOrData.GetString(l["request_id"]) == request_id)
                    group l by new {
                        Agenda = request_id == "nefiltrovat" ? GetNullOrData.GetString(l["Agenda"], true) : null,
                        EventOrder = GetNullOrData.GetInt32(l["EventOrder"]),
                        EventType = GetNullOrData.GetString(l["EventType"], true),
                        EventTotalTime = GetNullOrData.GetDouble(l["EventTotalTime"]),
                        event_id = GetNullOrData.GetString(l["event_id"], true),
                        postback_id = request_id == "nefiltrovat" ? GetNullOrData.GetString(l["postback_id"], true) : null,
                        request_id = GetNullOrData.GetString(l["request_id"], true)
                    } into g
                    orderby g.Key.EventOrder
                    select new {
                        Agenda = request_id == "nefiltrovat" ? g.Key.Agenda : GetNullOrData.GetString(g.First()["Agenda"], true),
                        g.Key.EventOrder,
                        g.Key.EventType,
                        EventTotalTime = g.Key.EventTotalTime ?? 0,
                        g.Key.event_id,
                        g.Key.postback_id,
                        g.Key.request_id,
                        EventDBCommandTime = g.Sum(x => GetNullOrData.GetDouble(x["TotalTime"])) ?? 0
                    } into r
                    select new {
                        r.Agenda,
                        r.EventOrder,
                        r.EventType,
                        EventTotalTime = !r.EventOrder.HasValue ? r.EventDBCommandTime : r.EventTotalTime,
                        r.event_id,    
                        r.postback_id,      
                        r.request_id,    
                        r.EventDBCommandTime,
                        EventDBCommandPercentage = r.EventTotalTime == 0 ? 0 : r.EventDBCommandTime / r.EventTotalTime,
                        EventNoDBCommandTime = r.EventTotalTime - r.EventDBCommandTime < 0 ? 0 : r.EventTotalTime - r.EventDBCommandTime,
                        EventNoDBCommandPercentage = r.EventTotalTime == 0 ? 0 : ((r.EventTotalTime - r.EventDBCommandTime < 0 ? 0 : r.EventTotalTime - r.EventDBCommandTime) / r.EventTotalTime),
                    }    
                    ).ToDataTable();
        }

        /// <summary>
        /// Groups command rows by masked Command, Typ, Table and ids, so repeats of one statement
        /// with different literals add up, and sorts them by SumTotalTime descending. An explicit
        /// request_id replaces the agenda and postback filters, as in Events. Example: three runs
        /// totalling 900 give Count 3 and AvgTotalTime 300.
        /// </summary>
        public DataTable Commands(string agenda, string postback_id, string event_id, string request_id = "nefiltrovat") {
            return (from l in FullList.AsEnumerable().Where(l => request_id == "nefiltrovat" ? (GetNullOrData.GetString(l["postback_id"]) == postback_id && GetNullOrData.GetString(l["event_id"]) == event_id && GetNullOrData.GetString(l["Agenda"]) == agenda) : (GetNullOrData.GetString(l["request_id"]) == request_id && GetNullOrData.GetString(l["event_id"]) == event_id))
                    group l by new {
                        Agenda = GetNullOrData.GetString(l["Agenda"], true),
                        Command = GetNullOrData.GetString(l["Command"], true),
                        Typ = GetNullOrData.GetString(l["Typ"], true),
                        Table = GetNullOrData.GetString(l["Table"], true),
                        event_id = GetNullOrData.GetString(l["event_id"], true),
                        postback_id = request_id == "nefiltrovat" ? GetNullOrData.GetString(l["postback_id"], true) : null,
                        request_id = GetNullOrData.GetString(l["request_id"], true)
                    } into g
                    select new {
                        g.Key.Agenda,
                        g.Key.Command,
                        g.Key.Typ,
                        g.Key.Table,
                        g.Key.event_id,    
                        g.Key.postback_id,  
                        g.Key.request_id,

                        SumCallBack = g.Sum(x => GetNullOrData.GetDouble(x["CallBack"])) ?? 0,
                        SumDataLoaded = g.Sum(x => GetNullOrData.GetDouble(x["DataLoaded"])) ?? 0,
                        SumTotalTime = g.Sum(x => GetNullOrData.GetDouble(x["TotalTime"])) ?? 0,
                        SumSecondCallBack = g.Sum(x => GetNullOrData.GetDouble(x["SecondCallBack"])) ?? 0,
                        Count = g.Count(),
                        AvgTotalTime = g.Count() == 0 ? 0 : (g.Sum(x => GetNullOrData.GetDouble(x["TotalTime"])) ?? 0) / g.Count()
                    }
                    ).OrderByDescending(x => x.SumTotalTime).ToDataTable();
        }

        /// <summary>
        /// Reads _list rather than FullList, so Agenda is the command's own, with no fallback to
        /// the event or postback. Command is compared after trimming, ordinally and
        /// case-sensitively, and rows come back in parse order.
        /// </summary>
        public DataTable CommandsTexts(string agenda, string postback_id, string event_id, string Command, string request_id = "nefiltrovat") {
            return _list
                    .FindAll(l => request_id == "nefiltrovat" ? (l.Agenda == agenda && l.postback_id == postback_id && l.event_id == event_id && String.Equals((l.Command ?? string.Empty).Trim(), (Command ?? string.Empty).Trim(), StringComparison.Ordinal)) : (l.request_id == request_id && l.event_id == event_id && String.Equals((l.Command ?? string.Empty).Trim(), (Command ?? string.Empty).Trim(), StringComparison.Ordinal)))
                    .OrderBy(x => x.Order)
                    .ToDataTable();
        }

        public List<postback_log_line> PostBackList {
            get {
                return _postbacklist;
            }
        }

        public List<event_log_line> EventList {
            get {
                return _eventlist;
            }
        }

        /// <summary>
        /// Builds a regex on every call from key, which is a pattern fragment, so callers must
        /// escape literal text. Returns the time of the first stamp whose line continues with key,
        /// or null. Example: the key "TPage value=OnLoad\(EventArgs\) start" finds the time on that
        /// start line.
        /// </summary>
        protected static DateTime? getTimeFromBegin(string key, string log) {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(log)) {
                return null;
            }

            Match match = CreateRegex(@"(?<time>" + TimePattern + @")(?=;\d{1,3},\d{1,7};/\S+;" + key + ")").Match(log);
            return ParseNullableTime(match.Success ? match.Groups["time"].Value : null);
        }

        protected static string getAgenda(string log) {
            if (string.IsNullOrEmpty(log)) {
                return null;
            }

            Match match = AgendaRegex.Match(log);
            return match.Success ? match.Groups["agenda"].Value : null;
        }

        protected static string getEventType(string log) {
            if (string.IsNullOrEmpty(log)) {
                return null;
            }

            Match match = EventTypeRegex.Match(log);
            return match.Success ? match.Groups["event"].Value : null;
        }

        /// <summary>
        /// DateTime.TryParse on a bare time gives that time on today's date, so only differences
        /// between parsed values carry meaning. Text that does not parse gives null.
        /// </summary>
        private static DateTime? ParseNullableTime(string value) {
            if (string.IsNullOrWhiteSpace(value)) {
                return null;
            }

            DateTime parsed;
            return DateTime.TryParse(value, out parsed) ? (DateTime?)parsed : null;
        }

        /// <summary>
        /// Returns null when the regex does not match or its time group does not parse.
        /// </summary>
        private static DateTime? GetTime(Regex regex, string text) {
            if (regex == null || string.IsNullOrEmpty(text)) {
                return null;
            }

            var match = regex.Match(text);
            return ParseNullableTime(match.Success ? match.Groups["time"].Value : null);
        }

        private static string GetGroupValue(Regex regex, string text, string groupName) {
            if (regex == null || string.IsNullOrEmpty(text)) {
                return null;
            }

            var match = regex.Match(text);
            return match.Success ? match.Groups[groupName].Value : null;
        }

        /// <summary>
        /// One SQL command span with its raw timestamps; durations are computed each time they are
        /// read.
        /// </summary>
        public class trace_log_line {
            /// <summary>
            /// Time of the "Server CallBack" label. The next three fields hold the "Data Loaded",
            /// "Execute SQL Command Again" and "Server CallBack Again" times.
            /// </summary>
            private DateTime? callback;
            private DateTime? dataloaded;
            private DateTime? secondstart;
            private DateTime? secondcallback;

            public string postback_id;
            public string event_id;
            public string request_id;

            /// <summary>
            /// Each value comes from the first matching label in the span. A missing label leaves
            /// null, which makes every duration that depends on it null.
            /// </summary>
            public trace_log_line(int poradi, string log, string pb_id, string ev_id, string req_id) {
                Order = poradi;
                Start = GetTime(SqlCommandStartTimeRegex, log);
                Agenda = getAgenda(log);
                postback_id = pb_id;
                event_id = ev_id;
                request_id = req_id;
                Typ = GetGroupValue(CommandTypeInTraceRegex, log, "type");

                callback = GetTime(ServerCallbackTimeRegex, log);
                dataloaded = GetTime(DataLoadedTimeRegex, log);
                secondstart = GetTime(ExecuteAgainTimeRegex, log);
                secondcallback = GetTime(ServerCallbackAgainTimeRegex, log);

                CommandText = GetGroupValue(CommandTextRegex, log, "command");
                // Table is derived from CommandText, so it is set after it.
                Table = getTables();

                if (string.IsNullOrEmpty(Command) && !string.IsNullOrEmpty(CommandText)) {
                    // Command is CommandText with compared literals removed, and Commands groups
                    // on it.
                    Command = SqlValueMaskRegex.Replace(CommandText, "${prefix}");
                }

                if (string.IsNullOrEmpty(CommandType) && !string.IsNullOrEmpty(Command)) {
                    // For example, a masked command starting with "select *" gives CommandType
                    // SELECT.
                    CommandType = GetGroupValue(SqlCommandTypeRegex, Command, "type")?.ToUpperInvariant();
                }
            }

            /// <summary>
            /// Example: "select * from Orders, Customers where id = 1" captures "Orders, Customers
            /// ", takes the first word of each entry and returns "Customers, Orders", distinct,
            /// sorted and joined with ", ". Returns null when nothing is found.
            /// </summary>
            private string getTables() {
                if (string.IsNullOrWhiteSpace(CommandText)) {
                    return null;
                }

                MatchCollection matches = TableNamesRegex.Matches(CommandText);
                List<string> tables = new List<string>();

                foreach (Match match in matches) {
                    string rawTables = match.Groups["tables"].Value;
                    if (string.IsNullOrWhiteSpace(rawTables)) {
                        continue;
                    }

                    foreach (string rawTable in rawTables.Split(',')) {
                        Match nameMatch = WordRegex.Match(rawTable);
                        if (nameMatch.Success && !string.IsNullOrWhiteSpace(nameMatch.Value)) {
                            tables.Add(nameMatch.Value);
                        }
                    }
                }

                return tables.Count == 0
                    ? null
                    : String.Join(", ", tables.Distinct().OrderBy(x => x).ToArray());
            }

            public DateTime? Start {
                set; get;
            }

            public int Order {
                set;get;
            }

            public string Table {
                set; get;
            }

            /// <summary>
            /// Splits Table back into names; returns an empty list when Table is blank.
            /// </summary>
            public List<string> Tables {
                get {
                    return string.IsNullOrWhiteSpace(Table) 
                        ? new List<string>() 
                        : Table
                            .Split(',')
                            .Select(x => x.Trim())
                            .Where(x => !string.IsNullOrWhiteSpace(x))
                            .ToList();
                }
            }

            public string Typ {
                set; get;
            }

            public string CommandText {
                set; get;
            }
            
            public string CommandType { 
                set; get;
            }

            /// <summary>
            /// Time from the command start to the first callback; lifted subtraction gives null if
            /// either is missing. Example: a start of 12:00:00.000 and a callback at 12:00:00.004
            /// give a 4 ms span, reported through TotalMicroseconds.
            /// </summary>
            public double? CallBack {
                get {
                    TimeSpan? span = callback - Start;
                    return span.HasValue
                        ? span.Value.TotalMicroseconds()
                        : (double?)null;
                }
            }

            public double? SumCallBack {
                set; get;
            }

            /// <summary>
            /// Time from callback to data loaded. With the callback at .004 and data loaded at
            /// .010, the span is 6 ms.
            /// </summary>
            public double? DataLoaded {
                get {
                    TimeSpan? span = dataloaded - callback;
                    return span.HasValue
                        ? span.Value.TotalMicroseconds()
                        : (double?)null;
                }
            }
            
            public double? SumDataLoaded {
                set; get;
            }

            /// <summary>
            /// Start to data loaded when that time exists, otherwise start to callback. In the
            /// example above, this gives 10 ms.
            /// </summary>
            public double? TotalTime {
                get {
                    TimeSpan? span = dataloaded.HasValue ? dataloaded - Start : callback - Start;
                    return span.HasValue
                        ? span.Value.TotalMicroseconds()
                        : (double?)null;
                }
            }

            public double? SumTotalTime {
                set; get;
            }

            /// <summary>
            /// Duration of the repeated execution, independent of the first run's timestamps.
            /// </summary>
            public double? SecondCallBack {
                get {
                    TimeSpan? span = secondcallback - secondstart;
                    return span.HasValue
                        ? span.Value.TotalMicroseconds()
                        : (double?)null;
                }
            }

            public double? SumSecondCallBack {
                set; get;
            }

            public string Command {
                set; get;
            }

            public double? Count {
                set; get;
            }

            public string Agenda {
                set; get;
            }
        }

        /// <summary>
        /// One TPage handler span inside a postback.
        /// </summary>
        public class event_log_line {
            private DateTime? start;
            private DateTime? end;

            public event_log_line(int poradi, string log, string pb_id, string req_id) {

                // The id is a hash of the span text, so two spans with identical text get the same
                // id and join to each other's commands.
                event_id = HashAndCrypto.GetHash(log ?? string.Empty);
                Agenda = getAgenda(log);
                postback_id = pb_id;
                request_id = req_id;

                EventOrder = poradi;
                EventType = getEventType(log);
                if (!string.IsNullOrEmpty(EventType)) {
                    // The signature is escaped because getTimeFromBegin treats the key as a
                    // pattern; its parentheses would otherwise form a group.
                    string escapedEventType = Regex.Escape(EventType);
                    start = getTimeFromBegin("TPage value=" + escapedEventType + " start", log);
                    end = getTimeFromBegin("TPage value=" + escapedEventType + " end", log);
                }
      
            }

            public string EventType {
                set; get;
            }

            public string event_id {
                set; get;
            }

            public string postback_id {
                set;get;
            }

            public string request_id {
                set; get;
            }

            public int EventOrder {
                set; get;
            }

            public string Agenda {
                set; get;
            }

            /// <summary>
            /// Null unless both the start line and the end line were found and parsed.
            /// </summary>
            public double? TotalTime {
                get {
                    return end.HasValue && start.HasValue
                        ? end.Value.Subtract(start.Value).TotalMicroseconds()
                        : (double?)null;
                }
            }
        }

        /// <summary>
        /// One postback span; like event_id, its id is a hash of its text.
        /// </summary>
        public class postback_log_line {
            private DateTime? start;
            private DateTime? end;

            public postback_log_line(int poradi, string log, string req_id, bool containsPreInit) {
                postback_id = HashAndCrypto.GetHash(log ?? string.Empty);
                request_id = req_id;
                PostbackOrder = poradi;
                // The keys are pre-escaped patterns for the span bounds that containsPreInit
                // chooses, so start and end come from the span's first and last stamps.
                start = getTimeFromBegin(containsPreInit ? "TPage value=OnPreInit\\(EventArgs\\) start" : "TPage value=OnInit\\(EventArgs\\) start", log);
                end = getTimeFromBegin(containsPreInit ? "TPage value=OnUnload\\(EventArgs\\) end" : "TPage value=OnPreRenderComplete\\(EventArgs e\\) end", log);
                Agenda = getAgenda(log);
            }

            public string Agenda {
                set; get;
            }

            public string postback_id {
                set; get;
            }

            public string request_id {
                set; get;
            }

            public int PostbackOrder {
                set; get;
            }

            public double? TotalTime {
                get {
                    return end.HasValue && start.HasValue
                        ? end.Value.Subtract(start.Value).TotalMicroseconds()
                        : (double?)null;
                }
            }
        }

        /// <summary>
        /// One request block, with figures taken from its Application_EndRequest summary line.
        /// </summary>
        public class request_log_line {
            private DateTime? start;
            private DateTime? end;

            public request_log_line(int poradi, string log) {
                RequestOrder = poradi;
                // This is the id for an empty block. A block without a summary line gets a hash of
                // its text instead. A block with a parsable start time gets that time text, so two
                // requests with the same start stamp share an id.
                request_id = "request_" + poradi.ToString();

                if (string.IsNullOrEmpty(log)) {
                    return;
                }

                Match match = RequestSummaryRegex.Match(log);
                if (!match.Success) {
                    request_id = HashAndCrypto.GetHash(log);
                    return;
                }

                string startValue = match.Groups["start"].Value;
                string endValue = match.Groups["end"].Value;
                DateTime parsed;

                if (DateTime.TryParse(startValue, out parsed)) {
                    start = parsed;
                    request_id = startValue;
                }

                if (DateTime.TryParse(endValue, out parsed)) {
                    end = parsed;
                }

                // These are assigned only after a successful match, so they stay null for blocks
                // without a summary line.
                Method = match.Groups["method"].Value;
                Path = match.Groups["path"].Value;
                ContentType = match.Groups["contentType"].Value;
                ResponseContentType = match.Groups["responseContentType"].Value;

                long contentLength;
                // ContentLength stays 0 when the digits do not fit in a long.
                if (long.TryParse(match.Groups["contentLength"].Value, out contentLength)) {
                    ContentLength = contentLength;
                }
            }

            public string Path {
                set; get;
            }

            public string Method {
                set; get;
            }

            public string request_id {
                set; get;
            }

            public string ContentType {
                set; get;
            }

            public long ContentLength {
                set; get;
            }

            public string ResponseContentType {
                set; get;
            }

            public int RequestOrder {
                set; get;
            }

            /// <summary>
            /// Example: a start of 12:00:00.1000000 and an end of 12:00:00.3500000 give a 250 ms
            /// span.
            /// </summary>
            public double? TotalTime {
                get {
                    return end.HasValue && start.HasValue
                        ? end.Value.Subtract(start.Value).TotalMicroseconds()
                        : (double?)null;
                }
            }
        }
    }
}
