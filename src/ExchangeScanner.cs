/*
 * Opens a WMI scope on one server and reads four record kinds from it: mailboxes, the server
 * itself, public folders and directory access entries. The constructor builds the namespace path,
 * connects, runs a probe query and loads a per-domain list of hidden properties. Each nested
 * collector runs one WQL query on the scanner's shared scope and copies each property not on that
 * list into a flat record. Most failures end the loop, set hasError, extend errorLog and keep the
 * half-built record marked failed. CollectServers writes the site map and status flag that two
 * other collectors read, so they see its results only when it runs first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;

using ADCRLib;
using ADCRLib.Exchange2010;


    /// <summary>
    /// Reads Exchange objects of a domain through WMI.
    /// </summary>
    internal sealed class ExchangeScanner
    {

        /// <summary>
        /// Task Context
        /// </summary>
        private CTaskInfo taskInfoXml = Program.CurrentTaskInfo;
                        
        // Management Objects
        private string DomainPath = String.Empty;
        /// <summary>
        /// Left at its defaults unless the test login flag supplies credentials; ReleaseConnection
        /// sets it back to null.
        /// </summary>
        private System.Management.ConnectionOptions conn = null;
        /// <summary>
        /// The probe and every nested collector query through this one scope, reached from the
        /// collectors through parentClass; it is connected once, in the constructor.
        /// </summary>
        private ManagementScope ourScope = null;
        /// <summary>
        /// server names collected per site
        /// </summary>
        private Hashtable htServerNamesBySite = new Hashtable();
        /// <summary>
        /// Contains not visible property list which should be omitted in event viewing table
        /// </summary>
        private Hashtable htNotVisibleAttributes = new Hashtable();
        
        /// <summary>
        /// Written by CollectServers from the server's status value and read only in the public
        /// folder collector's catch block, where a true value lets an error with a certain message
        /// pass unrecorded. It stays false until CollectServers has run on this instance.
        /// </summary>
        private bool detectedRecipientUpdateService_wasNotDetected = false;
        /// <summary>
        /// Name given to the constructor; CollectServers filters its query by it, escaped, and
        /// every collector puts it into error descriptions as the server where the problem
        /// occurred.
        /// </summary>
        private string serverName = string.Empty;
        /// <summary>
        /// Also written into every directory access description, so a change to how it is built
        /// changes those texts as well as the connection path.
        /// </summary>
        private string strDomainNameManagedKey = string.Empty;



        /// <summary>
        /// Connects to the WMI scope of the domain
        /// </summary>
        /// <param name="sServerName">server to connect to</param>
        internal ExchangeScanner( string sServerName )
        {
            // Filled only inside the catch blocks, as the location prefix of the wrapped
            // exception; it stays empty on success.
            string exception_LOCATION = String.Empty;

            try
            {
                serverName = sServerName;

                // The managed key joins the scanned name with the task's domain name; the same
                // key, lowercased, is looked up in htServerNamesBySite when directory access records
                // build dcName.
                strDomainNameManagedKey = sServerName + StringTable.bzt(638451881) + taskInfoXml.strDomainName;

                // The scope path is the managed key wrapped by a fixed prefix and suffix, so the
                // connection targets the name joined with the domain rather than the bare server
                // name.
                DomainPath = StringTable.bzt(638466294) + strDomainNameManagedKey + StringTable.bzt(638522268);

                // The full path is traced before connecting, so a later connection failure can be
                // matched to the path that was tried.
                Trace.TraceInformation( StringTable.bzt(638522236) + DomainPath );

                // With no username set, ConnectionOptions connects under the identity of the
                // running process.
                conn = new System.Management.ConnectionOptions();

                // When the test login flag is set, the given account and password are used and
                // impersonation is requested; otherwise the defaults above apply.
                if (ADCRLib.Exchange2010.EcrGlobals.testUseLogin)
                {
                    conn.Username = ADCRLib.Exchange2010.EcrGlobals.testLogin;
                    conn.Password = ADCRLib.Exchange2010.EcrGlobals.testPassword;
                    conn.Impersonation = System.Management.ImpersonationLevel.Impersonate;
                }

                // A newly built scope is not yet connected, so the check is true here and Connect
                // runs; any failure is raised inside the try and reaches the catch blocks below.
                ourScope = new ManagementScope( DomainPath, conn );
                if (!ourScope.IsConnected)
                    ourScope.Connect();


                // Runs before the hidden list is loaded, so a scope that connects but cannot
                // answer queries fails the constructor at this step and the list is never read.
                detect_IfRecipientUpdateService_isAvailable();

                // The hidden-property file is chosen from a fixed name and the task's domain name;
                // its entries fill htNotVisibleAttributes, which IsOmitted consults for every
                // property a collector copies.
                string omitFilePath = ADCRLib.ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638513682), taskInfoXml.strDomainName);
                ADCRLib.ADChangeBuilder.OmitElementsToHash(omitFilePath, htNotVisibleAttributes);
            }
            catch (System.Runtime.InteropServices.COMException Cex)
            {
                // All three handlers take the same steps: build the location prefix, trace the
                // path with the full exception, drop the connection options, and wrap the error in
                // CollectionException with the original as inner exception. The COM and management
                // types come first because the last handler takes every other exception.
                exception_LOCATION = MessageText.bhn() + StringTable.bzt(638456865);

                // The trace carries the full exception text, while the wrapped exception keeps
                // only the location prefix and the message.
                Trace.TraceInformation(exception_LOCATION + StringTable.bzt(638522189) + DomainPath + Environment.NewLine + Cex.ToString() );

                ReleaseConnection();
                
                // Callers see only CollectionException from this constructor; the inner exception
                // keeps the original type and stack.
                throw new CollectionException( (exception_LOCATION + Cex.Message), Cex );
            }
            catch (System.Management.ManagementException Mex)
            {
                exception_LOCATION = MessageText.bhn() + StringTable.bzt(638456865);

                Trace.TraceInformation(exception_LOCATION + StringTable.bzt(638522189) + DomainPath + Environment.NewLine + Mex.ToString() );

                ReleaseConnection();                
                
                throw new CollectionException( (exception_LOCATION + Mex.Message ), Mex );
            }
            catch (Exception ex)
            {
                exception_LOCATION = MessageText.bhn() + StringTable.bzt(638456865);

                Trace.TraceInformation(exception_LOCATION + StringTable.bzt(638522189) + DomainPath + Environment.NewLine + ex.ToString() );

                ReleaseConnection();

                throw new CollectionException( (exception_LOCATION + ex.Message), ex );
            }
        }


        /// <summary>
        /// Runs a probe query against the connected scope
        /// </summary>
        private void detect_IfRecipientUpdateService_isAvailable()
        {
            // Uses the same query text as CollectDirectoryAccess, so a successful probe shows that
            // query runs on this scope.
            string objectQuery = StringTable.bzt(638511492);

            ObjectQuery query = new ObjectQuery(objectQuery);
            using ManagementObjectSearcher queryInst = new ManagementObjectSearcher(ourScope, query);
            using ManagementObjectCollection queryCol = queryInst.Get();
            // The loop body is empty: iterating only forces the results to be read, so a query
            // that fails throws into the constructor instead of later in a collector. No state is
            // set here.
            foreach (ManagementObject WmiObject in queryCol)
            { }
        }



        /// <summary>
        /// Turns a WMI property value into text, mapping null to an empty string, so the string
        /// operations on derived values further down do not meet a null reference from this source.
        /// </summary>
        private static string GrabValue(object originalDataType)
        {
            if (originalDataType == null)
                return string.Empty;
            else
                return originalDataType.ToString();
        }

        /// <summary>
        /// Escapes a value for a quoted WQL string. Backslashes are doubled first so the
        /// backslashes added before quotes are not doubled again; for example a'b gains one
        /// backslash before the quote, while a lone backslash becomes two. Null or empty input is
        /// returned unchanged.
        /// </summary>
        private static string EscapeWqlValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Traces the full exception together with the query or event text, then returns a one-line
        /// description: local time, a short part naming target type and server, the exception
        /// message, then the event text. Collectors append the result to errorLog.
        /// </summary>
        private static string CreateExtendedDescription(
            Exception ex, string strEvent
            , string targetType
            , string strServerWhereProblemOccured)
        {
            string shortExDescription = StringTable.bzt(638522206) + targetType
                + StringTable.bzt(638522158)
                + strServerWhereProblemOccured + Environment.NewLine
                ;

            System.Diagnostics.Trace.TraceError( shortExDescription + StringTable.bzt(638522119) + strEvent + Environment.NewLine + ex.ToString() );

            // save last state for original description
            //
            string extendedDescription = DateTime.Now + StringTable.bzt(638457965) + shortExDescription + ex.Message;
            // The event text goes last, after the message, so the log entry reads time, target,
            // server, error, query.
            extendedDescription = extendedDescription + StringTable.bzt(638521577) + strEvent;


            return extendedDescription;
        }



        /// <summary>
        /// Timestamped message stored as errorText on a record that failed mid-build; unlike
        /// CreateExtendedDescription it neither traces nor names the server.
        /// </summary>
        private static string SimpleExceptionMessageWithTime(Exception ex)
        {
            return DateTime.Now + StringTable.bzt(638457965) + ex.Message;
        }


        /// <summary>
        /// True when the property is on the hidden list for the given category; callers pass the
        /// record kind name as the category, first.
        /// </summary>
        internal bool IsOmitted(string strADCategory, string strPropName)
        {
            // Every collector calls this once per property with the record's kind name as
            // category, so the hidden list can hide a property for one record kind and not for
            // another.
            return ADCRLib.ADObject.OmitProperty(strADCategory, strPropName, null ,htNotVisibleAttributes);
        }

        #region Nested class MailboxCollector
        /// <summary>
        /// Mailbox WMI Session
        /// </summary>
        internal sealed class MailboxCollector
        {
            /// <summary>
            /// Owning scanner, giving access to its scope, server name and hidden-property check.
            /// </summary>
            private ExchangeScanner parentClass;
            /// <summary>
            /// error flag
            /// </summary>
            internal bool hasError = false;
            /// <summary>
            /// error content
            /// </summary>
            internal string errorLog = string.Empty;

            /// <summary>
            /// Starts with a clean error state; the flag and log then accumulate over every
            /// CollectMailboxes call on this instance, since that method never clears them.
            /// </summary>
            internal MailboxCollector(ExchangeScanner parent)
            {
                 parentClass = parent;
                 this.hasError = false;
                 this.errorLog = string.Empty;
            }


            /// <summary>
            /// Reads mailbox entities
            /// </summary>
            /// <returns>mailbox entities list</returns>
            internal List<MailboxRecord> CollectMailboxes()
            {
                // Records collected so far; on failure they are still returned, followed by the
                // half-built record if there is one.
                List<MailboxRecord> arrEntries = new List<MailboxRecord>();

                string strQuery = string.Empty;
                // Points at the record being filled; it is set back to null after each Add, so the
                // catch block adds a record only when the failure happened while building it.
                MailboxRecord currentData = null;

                try
                {
                    // The query text is kept outside the try so the catch block can put it into
                    // the error description.
                    strQuery = StringTable.bzt(638521975);

                    ObjectQuery query = new ObjectQuery(strQuery);
                    using ManagementObjectSearcher queryInst = new ManagementObjectSearcher(parentClass.ourScope, query);
                    using ManagementObjectCollection queryCol = queryInst.Get();

                    System.Diagnostics.Trace.TraceInformation(StringTable.bzt(638521900) + queryCol.ToString());
                    System.Diagnostics.Trace.TraceInformation(StringTable.bzt(638521868) + queryCol.Count);


                    // Each row becomes one record; an exception in any row ends the whole loop, so
                    // later rows are not read.
                    foreach (ManagementObject WmiObject in queryCol)
                    {
                        currentData = new MailboxRecord();


                        // The primary address is read only when not hidden, because nothing else
                        // in this method uses it.
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638521879)))
                            currentData.primaryAddress = GrabValue(WmiObject[StringTable.bzt(638521879)]);

                        // Database name, server name, alias, domain, container and policy are read
                        // into locals before the hidden check because the display name and
                        // description below use them even when the record field stays unset.
                        string databaseName = GrabValue(WmiObject[StringTable.bzt(638500206)]);
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500206)))
                            currentData.databaseName = databaseName;

                        string serverName = GrabValue(WmiObject[StringTable.bzt(638500221)]);
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500221)))
                            currentData.serverName = serverName;

                        string alias = GrabValue(WmiObject[StringTable.bzt(638500166)]);
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500166)))
                            currentData.alias = alias;

                        string domain = GrabValue(WmiObject[StringTable.bzt(638500176)]);
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500176)))
                            currentData.domain = domain;

                        string container = GrabValue(WmiObject[StringTable.bzt(638500145)]);
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500145)))
                            currentData.container = container;

                        // Quota, like the primary address, is fetched only when not hidden.
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500120)))
                            currentData.quota = GrabValue(WmiObject[StringTable.bzt(638500120)]);

                        string policy = GrabValue(WmiObject[StringTable.bzt(638500129)]);
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500129)))
                            currentData.policy = policy;


                        // The display name is cut from the database name by position: the first
                        // part runs from offset 3 up to the first marker, the second from that
                        // marker's position plus 4 up to a second marker. With markers at 10 and
                        // 20, characters 3 to 9 and 14 to 19 are taken. A missing marker gives -1,
                        // Substring throws, the loop ends and this record is added as failed.
                        int nameEnd = databaseName.IndexOf(StringTable.bzt(638522358));
                        currentData.displayName = StringTable.bzt(638457612) + databaseName.Substring(3, nameEnd - 3);

                        int groupEnd = databaseName.IndexOf(StringTable.bzt(638522313));
                        currentData.displayName = currentData.displayName + StringTable.bzt(638522332) + databaseName.Substring(nameEnd + 4, groupEnd - nameEnd - 4);
                        // Domain, container, policy and server name follow, each behind its fixed
                        // separator, taken from the locals read above.
                        currentData.displayName = currentData.displayName + StringTable.bzt(638522274) + domain;
                        currentData.displayName = currentData.displayName + StringTable.bzt(638457612) + container;
                        currentData.displayName = currentData.displayName + StringTable.bzt(638457612) + policy;
                        currentData.displayName = currentData.displayName + StringTable.bzt(638522290) + serverName;

                        // The description is the kind name with the alias wrapped between two
                        // fixed texts.
                        currentData.description = currentData.kind + StringTable.bzt(638491795) + alias + StringTable.bzt(638459136);


                        arrEntries.Add(currentData);
                        // Clearing the reference after Add keeps the catch block from adding this
                        // record a second time.
                        currentData = null;
                    }
                }
                catch (Exception ex)
                {
                    // The log joins descriptions with a newline only between entries, so the first
                    // error adds no leading blank line.
                    hasError = true;
                    errorLog = errorLog + (errorLog.Length == 0 ? String.Empty : Environment.NewLine ) + ExchangeScanner.CreateExtendedDescription(ex, strQuery
                        , ExchangeTargetType.Exchange_Mailbox.ToString()
                        , parentClass.serverName);

                    // Non-null only when the exception came after the record was created and
                    // before it was added.
                    if (currentData != null)
                    {
                        System.Diagnostics.Trace.TraceInformation( StringTable.bzt(638523117) );

                        currentData.failed = true;
                        // The record keeps whatever fields were filled before the failure and
                        // carries the timestamped message.
                        currentData.errorText = ExchangeScanner.SimpleExceptionMessageWithTime(ex);

                        arrEntries.Add(currentData);
                    }
                    
                }

                // Returned on success and failure alike; callers tell them apart by hasError and
                // each record's failed flag.
                return arrEntries;
            }

            /// <summary>
            /// Flat mailbox record; kind is also the category passed to IsOmitted, and the fields
            /// set to null stay null when the hidden list skips them.
            /// </summary>
            internal sealed class MailboxRecord
            {
                public ExchangeTargetType kind = ExchangeTargetType.Exchange_Mailbox;
                public string errorText = string.Empty;
                public bool failed = false;
                public string description = string.Empty;
                /// <summary>
                /// Built from the database name and the locals even when their own fields are
                /// hidden.
                /// </summary>
                public string displayName = string.Empty;
                public string primaryAddress = null;
                public string databaseName = null;
                public string serverName = null;
                public string alias = null;
                public string domain = null;
                public string container = null;
                public string quota = null;
                public string policy = null;

                public MailboxRecord()
                {
                }
            }
        }
        #endregion

#region Nested class ServerCollector
        /// <summary>
        /// Servers WMI Session
        /// </summary>
        internal sealed class ServerCollector
        {
            /// <summary>
            /// Owning scanner; besides reading its scope, this collector writes the scanner's site
            /// map and status flag.
            /// </summary>
            private ExchangeScanner parentClass;
            /// <summary>
            /// error flag
            /// </summary>
            internal bool hasError = false;
            /// <summary>
            /// error content
            /// </summary>
            internal string errorLog = string.Empty;

            /// <summary>
            /// Starts with a clean error state that then accumulates over every CollectServers call
            /// on this instance.
            /// </summary>
            internal ServerCollector(ExchangeScanner parent)
            {
                 parentClass = parent;
                 this.hasError = false;
                 this.errorLog = string.Empty;
            }

            /// <summary>
            /// Reads the server entity of the domain
            /// </summary>
            /// <returns>server entities list</returns>
            internal List<ServerRecord> CollectServers()
            {
                List<ServerRecord> arrEntries = new List<ServerRecord>();

                string strQuery = string.Empty;
                ServerRecord currentData = null;

                // Starts a step trace that grows as each stage finishes; it is written as a
                // warning after the try, on success or failure, so its last entry shows how far
                // the run got.
                string extraDiagnostics = StringTable.bzt(638523070);

                try
                {
                    // The server name is escaped before it goes between the fixed query parts, so
                    // a quote or backslash in the name stays text inside the literal.
                    strQuery = StringTable.bzt(638523063) + ExchangeScanner.EscapeWqlValue(parentClass.serverName) + StringTable.bzt(638486595);

                    System.Diagnostics.Trace.TraceInformation(strQuery);

                    ObjectQuery query = new ObjectQuery(strQuery);
                    // Each stage appends a marker to the step trace after it returns, so a failure
                    // in Get leaves only the markers before it.
                    ManagementObjectSearcher queryInst = new ManagementObjectSearcher(parentClass.ourScope, query);
                    extraDiagnostics = extraDiagnostics + StringTable.bzt(638522976);
                    ManagementObjectCollection queryCol = queryInst.Get();
                    extraDiagnostics = extraDiagnostics + StringTable.bzt(638523002);


                    // At most one row is processed because of the break at the end of the body.
                    foreach (ManagementObject WmiObject in queryCol)
                    {
                        Trace.TraceInformation(StringTable.bzt(638522956));
                        // A row marker is added per row before its properties, so the trace shows
                        // whether any row came back.
                        extraDiagnostics = extraDiagnostics + Environment.NewLine + StringTable.bzt(638522960);

                        currentData = new ServerRecord();

                        // Each property is copied only when not hidden, but its value is appended
                        // to the step trace either way.
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500085)))
                            currentData.name = GrabValue(WmiObject[StringTable.bzt(638500085)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522922) + GrabValue(WmiObject[StringTable.bzt(638500085)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500063)))
                            currentData.guid = GrabValue(WmiObject[StringTable.bzt(638500063)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522895) + GrabValue(WmiObject[StringTable.bzt(638500063)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500000)))
                            currentData.fqdn = GrabValue(WmiObject[StringTable.bzt(638500000)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522899) + GrabValue(WmiObject[StringTable.bzt(638500000)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500019)))
                            currentData.version = GrabValue(WmiObject[StringTable.bzt(638500019)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638523385) + GrabValue(WmiObject[StringTable.bzt(638500019)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499972)))
                            currentData.role = GrabValue(WmiObject[StringTable.bzt(638499972)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638523341) + GrabValue(WmiObject[StringTable.bzt(638499972)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499986)))
                            currentData.site = GrabValue(WmiObject[StringTable.bzt(638499986)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638523350) + GrabValue(WmiObject[StringTable.bzt(638499986)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499941)))
                            currentData.details = GrabValue(WmiObject[StringTable.bzt(638499941)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638523300) + GrabValue(WmiObject[StringTable.bzt(638499941)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499960)))
                            currentData.status = GrabValue(WmiObject[StringTable.bzt(638499960)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638523322) + GrabValue(WmiObject[StringTable.bzt(638499960)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499911)))
                            currentData.location = GrabValue(WmiObject[StringTable.bzt(638499911)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638523292) + GrabValue(WmiObject[StringTable.bzt(638499911)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499882)))
                            currentData.owner = GrabValue(WmiObject[StringTable.bzt(638499882)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638523234) + GrabValue(WmiObject[StringTable.bzt(638499882)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499855)))
                            currentData.created = GrabValue(WmiObject[StringTable.bzt(638499855)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638523202) + GrabValue(WmiObject[StringTable.bzt(638499855)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500324)))
                            currentData.modified = GrabValue(WmiObject[StringTable.bzt(638500324)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638523194) + GrabValue(WmiObject[StringTable.bzt(638500324)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500293)))
                            currentData.flags = GrabValue(WmiObject[StringTable.bzt(638500293)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638523158) + GrabValue(WmiObject[StringTable.bzt(638500293)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500269)))
                            currentData.domain = GrabValue(WmiObject[StringTable.bzt(638500269)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522617) + GrabValue(WmiObject[StringTable.bzt(638500269)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638482099)))
                            currentData.path = GrabValue(WmiObject[StringTable.bzt(638482099)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522566) + GrabValue(WmiObject[StringTable.bzt(638482099)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500287)))
                            currentData.className = GrabValue(WmiObject[StringTable.bzt(638500287)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522580) + GrabValue(WmiObject[StringTable.bzt(638500287)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500234)))
                            currentData.contact = GrabValue(WmiObject[StringTable.bzt(638500234)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522530) + GrabValue(WmiObject[StringTable.bzt(638500234)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500691)))
                            currentData.notes = GrabValue(WmiObject[StringTable.bzt(638500691)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522497) + GrabValue(WmiObject[StringTable.bzt(638500691)]);


                        // serverNames comes from the same property as version, read again so the
                        // hidden list does not affect it.
                        string versionText = GrabValue(WmiObject[StringTable.bzt(638500019)]);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522519) + versionText;

                        // Text from the first marker onward is cut away; a missing marker gives -1
                        // and Remove throws, ending collection with this record added as failed.
                        int cutIndex = versionText.IndexOf(StringTable.bzt(638522475));
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522413) + cutIndex.ToString();

                        currentData.serverNames = versionText.Remove(cutIndex);
                        // A fixed substring is then removed from what is left.
                        currentData.serverNames = currentData.serverNames.Replace(StringTable.bzt(638460886), string.Empty);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522402) + currentData.serverNames;

                        // The comma-separated parts are rejoined in reverse order, each behind a
                        // separator; for example a,b,c becomes separator c separator b separator
                        // a.
                        string[] nameParts = currentData.serverNames.Split(new char[] { ',' });
                        currentData.serverNames = string.Empty;
                        for (int i = nameParts.Length - 1; i >= 0; i--)
                        {
                            currentData.serverNames = currentData.serverNames + StringTable.bzt(638457612) + nameParts[i];
                        }
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522376) + currentData.serverNames;

                        // The description uses the raw value of one property even if that property
                        // is hidden from details.
                        currentData.description = currentData.kind + StringTable.bzt(638491795) + GrabValue(WmiObject[StringTable.bzt(638499941)]) + StringTable.bzt(638459136);
                        extraDiagnostics = extraDiagnostics + StringTable.bzt(638522390) + currentData.description;


                        // The record is added before the status and site steps, so a failure in
                        // them does not drop it.
                        arrEntries.Add(currentData);

                        // This inner try keeps a status or site lookup failure out of the record.
                        // A hidden status leaves status null, ToLower throws, and htServerNamesBySite is
                        // then not updated.
                        try
                        {
                            // Each call overwrites the flag with the result of this one
                            // comparison, so a later call can set it back to false.
                            if (currentData.status.ToLower() == StringTable.bzt(638522859))
                                parentClass.detectedRecipientUpdateService_wasNotDetected = true;
                            else
                                parentClass.detectedRecipientUpdateService_wasNotDetected = false;

                            // The lowercased site value keys the rejoined server names; a later
                            // call for the same site replaces the entry.
                            parentClass.htServerNamesBySite[GrabValue(WmiObject[StringTable.bzt(638499986)]).ToLower()] = currentData.serverNames;
                        }
                        catch (Exception ex)
                        {
                            // Failures here are only traced; they set no error flag and do not
                            // mark the record failed.
                            System.Diagnostics.Trace.TraceInformation(StringTable.bzt(638522878) + GrabValue(WmiObject[StringTable.bzt(638499986)]) + Environment.NewLine + ex.ToString());
                        }

                        // Cleared before the break so the outer catch cannot add this
                        // already-added record again.
                        currentData = null;
                        extraDiagnostics += StringTable.bzt(638522808);
                        // The break stops after one record; removing it would let later servers
                        // overwrite both the flag and the htServerNamesBySite entries.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Same error path as the mailbox collector, with the server target type in the
                    // description.
                    hasError = true;
                    errorLog = errorLog + (errorLog.Length == 0 ? String.Empty : Environment.NewLine ) + ExchangeScanner.CreateExtendedDescription(ex, strQuery
                        , ExchangeTargetType.Exchange_Server.ToString()
                        , parentClass.serverName);

                    if (currentData != null)
                    {
                        System.Diagnostics.Trace.TraceInformation( StringTable.bzt(638523117) );

                        currentData.failed = true;
                        currentData.errorText = ExchangeScanner.SimpleExceptionMessageWithTime(ex);

                        arrEntries.Add(currentData);
                    }
                }

                // Written whether or not the try finished, after the catch has recorded any error.
                System.Diagnostics.Trace.TraceWarning( extraDiagnostics );

                return arrEntries;
            }

            /// <summary>
            /// Flat server record; serverNames is not guarded by the hidden list and so starts
            /// empty rather than null.
            /// </summary>
            internal sealed class ServerRecord
            {
                public ExchangeTargetType kind = ExchangeTargetType.Exchange_Server;
                public string errorText = string.Empty;
                public bool failed = false;
                public string description = string.Empty;
                public string serverNames = string.Empty;
                public string name = null;
                public string guid = null;
                public string fqdn = null;
                public string version = null;
                public string role = null;
                public string site = null;
                public string details = null;
                public string status = null;
                public string location = null;
                public string owner = null;
                public string created = null;
                public string modified = null;
                public string flags = null;
                public string domain = null;
                public string path = null;
                public string className = null;
                public string contact = null;
                public string notes = null;

                public ServerRecord()
                {
                }
            }
        }

#endregion

#region Nested class PublicFolderCollector
        /// <summary>
        /// Public folders WMI Session
        /// </summary>
        internal sealed class PublicFolderCollector
        {
            /// <summary>
            /// Owning scanner; this collector reads its status flag when deciding whether to record
            /// an error.
            /// </summary>
            private ExchangeScanner parentClass;
            /// <summary>
            /// error flag
            /// </summary>
            internal bool hasError = false;
            /// <summary>
            /// error content
            /// </summary>
            internal string errorLog = string.Empty;

            /// <summary>
            /// constructor
            /// </summary>
            internal PublicFolderCollector(ExchangeScanner parent)
            {
                // Starts with a clean error state that then accumulates over every
                // CollectPublicFolders call on this instance.
                parentClass = parent;
                this.hasError = false;
                this.errorLog = string.Empty;
            }

            /// <summary>
            /// Reads public folder entities
            /// </summary>
            /// <returns>public folder entities list</returns>
            internal List<PublicFolderRecord> CollectPublicFolders()
            {
                List<PublicFolderRecord> arrEntries = new List<PublicFolderRecord>();

                string strQuery = string.Empty;
                // Id of the latest row read; the catch block adds it to the event text to point at
                // the row being processed when the error hit.
                string folderId = string.Empty;
                // Read per row before any skip and appended to the end of the path.
                string parentPath = string.Empty;
                PublicFolderRecord currentData = null;
                byte[] rawValue;


                try
                {
                    strQuery = StringTable.bzt(638522761);

                    ObjectQuery query = new ObjectQuery(strQuery);
                    ManagementObjectSearcher queryInst = new ManagementObjectSearcher(parentClass.ourScope, query);
                    ManagementObjectCollection queryCol = queryInst.Get();


                    // The result type and count are traced before the loop, so an empty result
                    // shows up in the trace.
                    System.Diagnostics.Trace.TraceInformation(StringTable.bzt(638522723) + queryCol.ToString());
                    System.Diagnostics.Trace.TraceInformation(StringTable.bzt(638522712) + queryCol.Count);


                    foreach (ManagementObject WmiObject in queryCol)
                    {
                        // Parent path and id are read before the skip test, so the id is current
                        // even for rows that are then skipped or that fail.
                        parentPath = GrabValue(WmiObject[StringTable.bzt(638522680)]);
                        folderId = GrabValue(WmiObject[StringTable.bzt(638499442)]);

                        // Rows whose type value, lowercased, equals a fixed text are skipped
                        // before any record is made, so they neither appear in the result nor
                        // count as failures.
                        if (GrabValue(WmiObject[StringTable.bzt(638499374)]).ToLower() == StringTable.bzt(638506419))
                            continue;

                        currentData = new PublicFolderRecord();

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499559)))
                            currentData.name = GrabValue(WmiObject[StringTable.bzt(638499559)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500063)))
                            currentData.alias = GrabValue(WmiObject[StringTable.bzt(638500063)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499533)))
                        {
                            if (WmiObject[StringTable.bzt(638499533)] != null)
                                rawValue = (byte[])WmiObject[StringTable.bzt(638499533)];
                        }

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499539)))
                            currentData.identity = GrabValue(WmiObject[StringTable.bzt(638499539)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499517)))
                            currentData.parent = GrabValue(WmiObject[StringTable.bzt(638499517)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499507)))
                            currentData.container = GrabValue(WmiObject[StringTable.bzt(638499507)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500000)))
                            currentData.policy = GrabValue(WmiObject[StringTable.bzt(638500000)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499487)))
                            currentData.quota = GrabValue(WmiObject[StringTable.bzt(638499487)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499425)))
                            currentData.created = GrabValue(WmiObject[StringTable.bzt(638499425)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499442)))
                            currentData.id = GrabValue(WmiObject[StringTable.bzt(638499442)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499420)))
                            currentData.guid = GrabValue(WmiObject[StringTable.bzt(638499420)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499374)))
                            currentData.type = GrabValue(WmiObject[StringTable.bzt(638499374)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499380)))
                            currentData.size = GrabValue(WmiObject[StringTable.bzt(638499380)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499328)))
                            currentData.rights = GrabValue(WmiObject[StringTable.bzt(638499328)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499821)))
                            currentData.owners = GrabValue(WmiObject[StringTable.bzt(638499821)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499825)))
                            currentData.permissions = GrabValue(WmiObject[StringTable.bzt(638499825)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499806)))
                            currentData.replicas = GrabValue(WmiObject[StringTable.bzt(638499806)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499911)))
                            currentData.status = GrabValue(WmiObject[StringTable.bzt(638499911)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499755)))
                            currentData.version = GrabValue(WmiObject[StringTable.bzt(638499755)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638482099)))
                            currentData.flags = GrabValue(WmiObject[StringTable.bzt(638482099)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499761)))
                            currentData.ownerName = GrabValue(WmiObject[StringTable.bzt(638499761)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499714)))
                            currentData.schema = GrabValue(WmiObject[StringTable.bzt(638499714)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499733)))
                            currentData.target = GrabValue(WmiObject[StringTable.bzt(638499733)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499709)))
                            currentData.comment = GrabValue(WmiObject[StringTable.bzt(638499709)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499648)))
                            currentData.prefix = GrabValue(WmiObject[StringTable.bzt(638499648)]);

                        // Aliases are cast straight from the WMI value; a null value leaves the
                        // field null, and a value of another type throws and ends the loop.
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499630)))
                        {
                            if (WmiObject[StringTable.bzt(638499630)] != null)
                                currentData.aliases = (string[])WmiObject[StringTable.bzt(638499630)];
                        }

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499640)))
                            currentData.displayName = GrabValue(WmiObject[StringTable.bzt(638499640)]);

                        // Members become two strings: one joins the first property of every member
                        // object, the other the second, each value followed by a separator.
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499609)))
                        {
                            if (WmiObject[StringTable.bzt(638499609)] != null)
                            {
                                ManagementBaseObject[] memberObjects = (ManagementBaseObject[])WmiObject[StringTable.bzt(638499609)];
                                int memberCount = memberObjects.Length;

                                // Both strings start from fixed texts, and the member values are
                                // appended after them.
                                currentData.members = new string[] { StringTable.bzt(638522624), StringTable.bzt(638522642) };

                                for (int i = 0; i < memberCount; i++)
                                {
                                    currentData.members[0] = currentData.members[0] + memberObjects[i].GetPropertyValue(StringTable.bzt(638522083)) + StringTable.bzt(638460834);
                                    currentData.members[1] = currentData.members[1] + memberObjects[i].GetPropertyValue(StringTable.bzt(638522099)) + StringTable.bzt(638460834);
                                }

                                // The trailing separator is dropped by removing one character; for
                                // example values a and b with separator S give aSbS, trimmed to
                                // aSb.
                                if (currentData.members[0].EndsWith(StringTable.bzt(638460834)))
                                    currentData.members[0] = currentData.members[0].Substring(0, currentData.members[0].Length - 1);

                                if (currentData.members[1].EndsWith(StringTable.bzt(638460834)))
                                    currentData.members[1] = currentData.members[1].Substring(0, currentData.members[1].Length - 1);
                            }
                        }

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499043)))
                            currentData.category = GrabValue(WmiObject[StringTable.bzt(638499043)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499018)))
                            currentData.label = GrabValue(WmiObject[StringTable.bzt(638499018)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499025)))
                        {
                            if (WmiObject[StringTable.bzt(638499025)] != null)
                                rawValue = (byte[])WmiObject[StringTable.bzt(638499025)];
                        }

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638499002)))
                            currentData.domain = GrabValue(WmiObject[StringTable.bzt(638499002)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638498946)))
                            currentData.server = GrabValue(WmiObject[StringTable.bzt(638498946)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638498964)))
                            currentData.database = GrabValue(WmiObject[StringTable.bzt(638498964)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638498938)))
                            currentData.forest = GrabValue(WmiObject[StringTable.bzt(638498938)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638498898)))
                            currentData.site = GrabValue(WmiObject[StringTable.bzt(638498898)]);


                        // The path is parsed from the created value's text: for each of two
                        // markers, the value starts at the marker's position plus its length plus
                        // 1 and ends at the next double quote found from one character past that
                        // start.
                        string createdValue = GrabValue(WmiObject[StringTable.bzt(638499425)]);

                        // For example a marker of length 4 at index 5 gives startIndex 10; if the
                        // next quote from index 11 is at 18, characters 10 to 17 are taken. A
                        // missing marker makes startIndex equal the marker length, and a missing
                        // quote makes Substring throw and ends the loop.
                        int startIndex = createdValue.IndexOf(StringTable.bzt(638522050)) + StringTable.bzt(638522050).Length + 1;
                        currentData.path = StringTable.bzt(638457612) + createdValue.Substring(startIndex, createdValue.IndexOf('"', startIndex + 1) - startIndex);
                        currentData.path += StringTable.bzt(638522021);

                        startIndex = createdValue.IndexOf(StringTable.bzt(638522037)) + StringTable.bzt(638522037).Length + 1;
                        currentData.path += createdValue.Substring(startIndex, createdValue.IndexOf('"', startIndex + 1) - startIndex);
                        // The schema value is appended raw, one fixed substring is then replaced
                        // by the separator throughout, and the parent path is wrapped onto the
                        // end.
                        currentData.path += GrabValue(WmiObject[StringTable.bzt(638499714)]);
                        currentData.path = currentData.path.Replace(StringTable.bzt(638475039), StringTable.bzt(638457612));
                        currentData.path = currentData.path + StringTable.bzt(638469849) + parentPath + StringTable.bzt(638459136);

                        // The description uses the raw server property even if the server field is
                        // hidden.
                        currentData.description = currentData.kind + StringTable.bzt(638491795) + GrabValue(WmiObject[StringTable.bzt(638498946)]) + StringTable.bzt(638459136);

                        arrEntries.Add(currentData);
                        currentData = null;
                    }
                }
                catch (Exception ex)
                {
                    // An error is dropped only when its message contains a fixed text and
                    // CollectServers set the status flag on this scanner. A dropped error still
                    // reaches the trace through CreateExtendedDescription but sets no flag, adds
                    // nothing to the log and keeps no partial record; either way the loop has
                    // ended.
                    bool ignoreError = false;
                    if (ex.Message.Contains(StringTable.bzt(638522005)) && parentClass.detectedRecipientUpdateService_wasNotDetected)
                        ignoreError = true;

                    // The event text carries the query and the last row id read, which may belong
                    // to a row that was skipped.
                    string strEvent = strQuery + Environment.NewLine + StringTable.bzt(638521956) + folderId;
                    string add = ExchangeScanner.CreateExtendedDescription(ex, strEvent
                        , ExchangeTargetType.Exchange_PublicFolder.ToString()
                        , parentClass.serverName);

                    if (!ignoreError)
                    {
                        hasError = true;
                        errorLog = errorLog + (errorLog.Length == 0 ? String.Empty : Environment.NewLine ) + add;

                        if (currentData != null)
                        {
                            System.Diagnostics.Trace.TraceInformation( StringTable.bzt(638523117) );

                            currentData.failed = true;
                            currentData.errorText = ExchangeScanner.SimpleExceptionMessageWithTime(ex);

                            arrEntries.Add(currentData);
                        }
                    }
                }

                // Returned on success and failure alike; an ignored error leaves hasError
                // unchanged for this call.
                return arrEntries;
            }

            /// <summary>
            /// Flat folder record; path starts empty because it is built from several properties
            /// outside the hidden-list checks.
            /// </summary>
            internal sealed class PublicFolderRecord
            {
                public ExchangeTargetType kind = ExchangeTargetType.Exchange_PublicFolder;
                public string errorText = string.Empty;
                public bool failed = false;
                public string description = string.Empty;
                public string path = string.Empty;
                public string name = null;
                public string alias = null;
                public string mail = null;
                public string identity = null;
                public string parent = null;
                public string container = null;
                public string policy = null;
                public string quota = null;
                public string created = null;
                public string id = null;
                public string guid = null;
                public string type = null;
                public string size = null;
                public string rights = null;
                public string owners = null;
                public string permissions = null;
                public string replicas = null;
                public string status = null;
                public string version = null;
                public string flags = null;
                public string ownerName = null;
                public string schema = null;
                public string target = null;
                public string comment = null;
                public string prefix = null;
                public string[] aliases = null;
                public string displayName = null;
                public string[] members = null;
                public string category = null;
                public string label = null;
                public string scope = null;
                public string domain = null;
                public string server = null;
                public string database = null;
                public string forest = null;
                public string site = null;

                public PublicFolderRecord()
                {
                }
            }
        }

#endregion

#region Nested class DsAccessCollector
        /// <summary>
        /// Directory access WMI Session
        /// </summary>
        internal sealed class DsAccessCollector
        {
            /// <summary>
            /// Owning scanner; this collector reads its site map and managed key.
            /// </summary>
            private ExchangeScanner parentClass;
            /// <summary>
            /// error flag
            /// </summary>
            internal bool hasError = false;
            /// <summary>
            /// error content
            /// </summary>
            internal string errorLog = string.Empty;

            /// <summary>
            /// Starts with a clean error state that then accumulates over every
            /// CollectDirectoryAccess call on this instance.
            /// </summary>
            internal DsAccessCollector(ExchangeScanner parent)
            {
                 parentClass = parent;
                 this.hasError = false;
                 this.errorLog = string.Empty;
            }

            /// <summary>
            /// Reads directory access entities
            /// </summary>
            /// <returns>directory access entities list</returns>
            internal List<DsAccessRecord> CollectDirectoryAccess()
            {
                List<DsAccessRecord> arrEntries = new List<DsAccessRecord>();

                string strQuery = string.Empty;
                DsAccessRecord currentData = null;

                try
                {
                    // Same query text as the constructor's probe.
                    strQuery = StringTable.bzt(638511492);

                    ObjectQuery query = new ObjectQuery(strQuery);
                    ManagementObjectSearcher queryInst = new ManagementObjectSearcher(parentClass.ourScope, query);
                    ManagementObjectCollection queryCol = queryInst.Get();


                    // Each row becomes one record; an exception in any row ends the whole loop.
                    foreach (ManagementObject WmiObject in queryCol)
                    {
                        currentData = new DsAccessRecord();


                        // The host is guarded by one property name but built from two: a mapped
                        // prefix from that property and a mapped suffix from another. Unmapped
                        // values give empty text, so host can end up empty.
                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500691)))
                        {
                            string hostSuffix = MapHostSuffix(GrabValue(WmiObject[StringTable.bzt(638511484)]));
                            currentData.host = MapHostPrefix(GrabValue(WmiObject[StringTable.bzt(638500691)])) + hostSuffix;
                        }

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638482099)))
                            currentData.site = GrabValue(WmiObject[StringTable.bzt(638482099)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500623)))
                            currentData.scope = GrabValue(WmiObject[StringTable.bzt(638500623)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500638)))
                            currentData.protocol = GrabValue(WmiObject[StringTable.bzt(638500638)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500066)))
                            currentData.account = GrabValue(WmiObject[StringTable.bzt(638500066)]);

                        if (!parentClass.IsOmitted(currentData.kind.ToString(), StringTable.bzt(638500627)))
                            currentData.role = GrabValue(WmiObject[StringTable.bzt(638500627)]);

                        try
                        {
                            // A missing key makes the Hashtable indexer return null, GrabValue
                            // turns that into empty text and only the separator remains;
                            // CollectServers must have run on this scanner for a non-empty prefix.
                            currentData.dcName = GrabValue(parentClass.htServerNamesBySite[parentClass.strDomainNameManagedKey.ToLower()]) + StringTable.bzt(638457612);
                        }
                        catch (Exception ex)
                        {
                            currentData.dcName = string.Empty;
                            System.Diagnostics.Trace.TraceInformation(StringTable.bzt(638511428) + Environment.NewLine + ex.ToString());
                        }

                        // The mapped prefix, a separator and the site value are appended whether
                        // or not those properties are hidden.
                        currentData.dcName = currentData.dcName + StringTable.bzt(638511410)
                            + MapHostPrefix(GrabValue(WmiObject[StringTable.bzt(638500691)])) + StringTable.bzt(638457612)
                            + GrabValue(WmiObject[StringTable.bzt(638482099)]);

                        // The description combines the kind, the managed key, the site and the raw
                        // host property, each behind a fixed separator.
                        currentData.description = currentData.kind + StringTable.bzt(638491795) + parentClass.strDomainNameManagedKey
                            + StringTable.bzt(638487674) + GrabValue(WmiObject[StringTable.bzt(638482099)])
                            + StringTable.bzt(638487674) + GrabValue(WmiObject[StringTable.bzt(638500691)])
                            + StringTable.bzt(638459136);


                        arrEntries.Add(currentData);
                        currentData = null;
                    }
                }
                catch (Exception ex)
                {
                    // Same error path as the other collectors, with the directory access target
                    // type in the description.
                    hasError = true;
                    errorLog = errorLog + (errorLog.Length == 0 ? String.Empty : Environment.NewLine ) + ExchangeScanner.CreateExtendedDescription(ex, strQuery
                        , ExchangeTargetType.Exchange_DSAccessDC.ToString()
                        , parentClass.serverName);

                    if (currentData != null)
                    {
                        System.Diagnostics.Trace.TraceInformation( StringTable.bzt(638523117) );

                        currentData.failed = true;
                        currentData.errorText = ExchangeScanner.SimpleExceptionMessageWithTime(ex);

                        arrEntries.Add(currentData);
                    }
                }

                return arrEntries;
            }

            #region Supporting methods

            /// <summary>
            /// Maps one of three fixed values to fixed text using ordinal, case-sensitive string
            /// equality; any other value, including the empty text GrabValue gives for null, yields
            /// empty.
            /// </summary>
            private string MapHostPrefix(string value)
            {
                string result = string.Empty;

                if (value == StringTable.bzt(638452344))
                    result = StringTable.bzt(638523131);
                else if (value == StringTable.bzt(638461191))
                    result = StringTable.bzt(638523080);
                else if (value == StringTable.bzt(638460653))
                    result = StringTable.bzt(638523073);

                return result;
            }

            /// <summary>
            /// Same scheme with two known values; every other value gives an empty suffix.
            /// </summary>
            private string MapHostSuffix(string value)
            {
                string result = string.Empty;

                if (value == StringTable.bzt(638452344))
                    result = StringTable.bzt(638523098);
                else if (value == StringTable.bzt(638461191))
                    result = StringTable.bzt(638523049);

                return result;
            }

            #endregion

            /// <summary>
            /// Flat directory access record; dcName is assigned for each row outside the
            /// hidden-list checks and so starts empty rather than null.
            /// </summary>
            internal sealed class DsAccessRecord
            {
                public ExchangeTargetType kind = ExchangeTargetType.Exchange_DSAccessDC;
                public string errorText = string.Empty;
                public bool failed = false;
                public string description = string.Empty;
                public string dcName = string.Empty;
                public string site = null;
                public string host = null;
                public string port = null;
                public string scope = null;
                public string protocol = null;
                public string account = null;
                public string role = null;

                public DsAccessRecord()
                {
                }
            }
        }
#endregion


        /// <summary>
        /// dispose WMI conection
        /// </summary>
        internal void ReleaseConnection()
        {
            // Only the options reference is cleared; ourScope and the collected maps keep their
            // values.
            conn = null;
        }
    }
