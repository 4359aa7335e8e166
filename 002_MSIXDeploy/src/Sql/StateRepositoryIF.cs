/*
 * Reads the Windows AppX state repository, two SQLite files, into plain data objects for one
 * installed package or for all shared package containers. GetPackageData opens the machine
 * repository and first looks up the Package row by its full name to get a package ID. That ID
 * selects the property, package-extension, policy and application rows, and each application ID
 * then selects its application-extension rows. Each extension's Category picks one of four
 * detail-table reads, and a separate connection to the deployment repository then supplies the
 * source URI. Every Read_ method appends to lists on the one PackageSqlData passed through the
 * chain. GetSpcData reads the container tables on its own connection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using System.IO;
using System.Windows;

namespace MSIXDeploy.Sql
{
    /// <summary>
    /// No connection is kept open between calls. The constructor and each public method open their
    /// own SqliteConnection and dispose it before returning, so instances hold only the two paths
    /// and a status flag.
    /// </summary>
    public class StateRepositoryIF
    {


        /// <summary>
        /// Fixed absolute path of the machine repository. GetPackageData and GetSpcData build their
        /// connection strings from it, and every package, application and container query runs
        /// against this file.
        /// </summary>
        string _FilePath_MachineRepository = @"C:\ProgramData\Microsoft\Windows\AppRepository\StateRepository-Machine.srd";
        /// <summary>
        /// Fixed absolute path of the deployment repository. The constructor probes it, and
        /// GetPackageData queries only its PackageSourceUri table.
        /// </summary>
        string _FilePath_DeploymentRepository = @"C:\ProgramData\Microsoft\Windows\AppRepository\StateRepository-Deployment.srd";



        /// <summary>
        /// Assigned on every path through the constructor, so it is not null once an instance
        /// exists. GetPackageData's two failure handlers also set it to false whenever a query
        /// block throws.
        /// </summary>
        private bool? AbleToopenDatabases;

        /// <summary>
        /// Probes both repository files by opening a connection and disposing it straight away. No
        /// query runs here, and every exception is caught, so construction itself does not throw on
        /// an unreadable file.
        /// </summary>
        public StateRepositoryIF()
        {
            // Existence is checked before any open. With Microsoft.Data.Sqlite's default
            // connection mode (ReadWriteCreate), opening a missing path would create a new, empty
            // database file instead of failing. If either file is missing, neither open is
            // attempted.
            if (File.Exists(_FilePath_MachineRepository) && File.Exists(_FilePath_DeploymentRepository))
            {
                try
                {
                    // The using block closes the probe connection as soon as Open returns, so the
                    // probe leaves no handle on the file.
                    using (SqliteConnection connectionMachine = new SqliteConnection("Data Source=" + _FilePath_MachineRepository))
                    {
                        // Open is the step that raises an exception if the file cannot be opened
                        // as a SQLite database. The assignment that follows runs only when Open
                        // succeeded.
                        connectionMachine.Open();
                        AbleToopenDatabases = true;
                    }
                }
                catch (Exception)
                {
                    AbleToopenDatabases = false;
                }

                // The deployment file is probed in its own try, so it is opened even when the
                // machine-file probe above failed.
                try
                {
                    using (SqliteConnection connectionDeployment = new SqliteConnection("Data Source=" + _FilePath_DeploymentRepository))
                    {
                        connectionDeployment.Open();
                        AbleToopenDatabases = true;
                    }
                }
                catch (Exception)
                {
                    AbleToopenDatabases = false;
                }
            }
            else
            {
                AbleToopenDatabases = false;
            }
        }

        /// <summary>
        /// Builds a PackageSqlData for the package whose PackageFullName matches the argument
        /// exactly. If nothing matches, the result is returned anyway with DataValid left at its
        /// default and PackageID left at its default, and the later queries then filter on that
        /// default ID. Exceptions from either database are swallowed here; they clear
        /// AbleToopenDatabases and DataValid, so a partly filled object comes back marked not
        /// valid.
        /// </summary>
        public PackageSqlData GetPackageData(string packageFullName)
        {

            // A new result object is made for each call, so lists from an earlier lookup never
            // carry over. DataValid becomes true only when Read_Package_Table finds a matching
            // Package row.
            PackageSqlData packageSqlData = new PackageSqlData();


            // One try covers every machine-repository read, so any exception that escapes a Read_
            // method skips the reads after it.
            try
            {
                // The connection lives only for this block. All machine reads, including the
                // per-extension detail reads, share it and must finish before it is disposed.
                using (SqliteConnection connectionMachine = new SqliteConnection("Data Source=" + _FilePath_MachineRepository))
                {
                    // The reads below run in a fixed order. Read_Package_Table has to come first
                    // because it sets PackageID, and each later call takes
                    // packageSqlData.PackageID at the moment it is called. If another read came
                    // first, it would filter on the unset ID and return nothing for the package.
                    connectionMachine.Open();

                    //Package
                    Read_Package_Table(packageSqlData, connectionMachine, packageFullName);

                    //Properties
                    Read_PackageProperty_Table(packageSqlData, connectionMachine, packageSqlData.PackageID);

                    //Extensions
                    Read_PackageExtension_Table(packageSqlData, connectionMachine, packageSqlData.PackageID);

                    //Policy
                    Read_PackagePolicy_Table(packageSqlData, connectionMachine, packageSqlData.PackageID);

                    //Application
                    Read_Application_Table(packageSqlData, connectionMachine, packageSqlData.PackageID);
                    // Runs only after Read_Application_Table has filled ApplicationSqlList. Each
                    // application's extension rows are appended to the one package-wide
                    // ApplicationExtensionSqlList, so that list mixes rows from all applications.
                    // Each row keeps its owning application in its Application field.
                    foreach (var application in packageSqlData.ApplicationSqlList)
                    {
                        Read_ApplicationExtension_Table(packageSqlData, connectionMachine, application._ApplicationID);
                    }

                    // Dispatches on the Category string with an exact, case-sensitive comparison.
                    // Four categories lead to a detail-table read. Each detail read gets the
                    // extension's own Application value and its extension ID, and every one of
                    // them appends to its own list on packageSqlData.
                    foreach (var appExt in packageSqlData.ApplicationExtensionSqlList)
                    {
                        switch (appExt.Category)
                        {
                            // For example, an extension row with Category
                            // "windows.appExecutionAlias", _ApplicationExtensionID 42 and
                            // Application 7 reads the AppExecutionAlias rows whose Extension is
                            // 42, and each one is stored with Application set to 7.
                            case "windows.appExecutionAlias":
                                Read_AppExecutionAlias_Table(packageSqlData, connectionMachine, appExt.Application, appExt._ApplicationExtensionID);
                                break;
                            case "windows.appService":
                                Read_AppService_Table(packageSqlData, connectionMachine, appExt.Application, appExt._ApplicationExtensionID);
                                break;
                            case "windows.fileTypeAssociation":
                                Read_FileTypeAssociation_Table(packageSqlData, connectionMachine, appExt.Application, appExt._ApplicationExtensionID);
                                break;
                            case "windows.protocol":
                                Read_Protocol_Table(packageSqlData, connectionMachine, appExt.Application, appExt._ApplicationExtensionID);
                                break;


                            // These categories are matched but read nothing further. They behave
                            // just like a category that is not listed at all, since the switch has
                            // no default branch.
                            case "windows.aboveLockScreen":
                                break;
                            case "windows.autoPlayContent":
                                break;
                            case "windows.backgroundTasks":
                                break;
                            case "windows.activatableClass.outOfProcessServer":
                                break;
                            case "windows.alarm":
                                break;
                            case "windows.shortcut":
                                break;
                            case "windows.search":
                                break;
                            case "windows.webAccountProvider":
                                break;
                        }
                    }



                }
            }
            catch (Exception)
            {
                // Any failure in the machine-repository reads ends the whole block at that point.
                // Rows that were already read stay in packageSqlData, which is marked not valid,
                // and the deployment query below still runs.
                AbleToopenDatabases = false;
                packageSqlData.DataValid = false;
            }



            // The deployment read is in its own try, so it still runs after a machine-repository
            // failure. It then uses whatever PackageID was set before that failure.
            try
            {
                // A second, separate connection is needed because the source URI is kept in the
                // deployment file, not in the machine file.
                using (SqliteConnection connectionDeployment = new SqliteConnection("Data Source=" + _FilePath_DeploymentRepository))
                {
                    connectionDeployment.Open();

                    // The command is bound to the deployment connection and is created again on
                    // each call to GetPackageData.
                    SqliteCommand cmdDeployment = connectionDeployment.CreateCommand();
                    string strColumnsDeployment = "_PackageSourceUriID," + "URI";
                    // The package ID goes in as the $pkgId parameter, never as text in the SQL, so
                    // the query text is the same for every package.
                    cmdDeployment.CommandText = "SELECT " + strColumnsDeployment
                                              + " FROM `main`.`PackageSourceUri` "
                                              + " WHERE Package = $pkgId ";
                    // When no Package row matched, PackageID still holds its unset value. The
                    // query then returns whatever rows carry that value, and often none, leaving
                    // PackageSource untouched.
                    cmdDeployment.Parameters.AddWithValue("$pkgId", packageSqlData.PackageID);

                    using (var readerPackageSourceUri = cmdDeployment.ExecuteReader())
                    {
                        // Every row with a readable URI assigns PackageSource. With several
                        // matching rows the last one read wins, and since the query has no ORDER
                        // BY, which row is last depends on SQLite's scan order.
                        while (readerPackageSourceUri.Read())
                        {
                            for (int i = 0; i < readerPackageSourceUri.FieldCount; i++)
                            {
                                string name = readerPackageSourceUri.GetName(i);
                                switch (name)
                                {
                                    case "_PackageSourceUriID":
                                        try
                                        {
                                            int dummy = readerPackageSourceUri.GetInt32(i);
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case "URI":
                                        try
                                        {
                                            // If GetString throws for this column, the catch below
                                            // leaves PackageSource at its previous value and goes
                                            // on to the next column.
                                            packageSqlData.PackageSource = readerPackageSourceUri.GetString(i);
                                        }
                                        catch
                                        {
                                            Type type = readerPackageSourceUri.GetFieldType(i);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failure here marks the whole result not valid, even when every
                // machine-repository read succeeded.
                AbleToopenDatabases = false;
                packageSqlData.DataValid = false;
            }


            // The object is always returned and never null. Callers must check DataValid to tell a
            // complete result from a missing or partly read package.
            return packageSqlData;

        }

        /// <summary>
        /// Returns every shared package container on the machine together with its package-family
        /// rows. Unlike GetPackageData, this method has no try, so an exception from opening the
        /// machine repository reaches the caller. Query errors are swallowed inside
        /// Read_SharedPackageContainer_Tables.
        /// </summary>
        public List<SpcSqlData> GetSpcData()
        {
            // A fresh list is made on each call, so the Clear at the start of
            // Read_SharedPackageContainer_Tables has nothing to remove on this path.
            List<SpcSqlData> spcSqlDataList = new List<SpcSqlData>();

            using (SqliteConnection connection = new SqliteConnection("Data Source=" + _FilePath_MachineRepository))
            {
                connection.Open();
                // Fills the list in place through the reference it is given. Containers come first
                // and their family rows are attached afterwards.
                Read_SharedPackageContainer_Tables(spcSqlDataList, connection);
                connection.Close();
            }
            return spcSqlDataList;
        }



        /// <summary>
        /// Finds the Package row whose PackageFullName equals the given string and copies its
        /// columns into packageSqlData. There is no try around the query itself, so an error from
        /// ExecuteReader, or from reading _PackageID, goes up to GetPackageData's handler. That
        /// handler then skips every read after this one.
        /// </summary>
        private void Read_Package_Table(PackageSqlData packageSqlData, SqliteConnection connectionMachine, string packageFullName)
        {
            SqliteCommand cmdEsent = connectionMachine.CreateCommand();
            // The switch below matches on the names that GetName returns. A column added here
            // without a matching case is read and then ignored, and a case without a column in
            // this list never runs.
            string strColumns = "_PackageID," + "PackageFamily,Architecture,PackageType,IsInbox,Flags,Flags2,Capabilities,SignatureOrigin,PackageOrigin,Enterprise,OSMinVersion,OSMaxVersionTested,SourceBundle";
            cmdEsent.CommandText = "SELECT " + strColumns
                              + " FROM Package " 
                              + "   WHERE PackageFullName = $pfn ";
            // The full name is bound as a parameter and compared exactly by SQLite's default
            // collation, so the lookup is case-sensitive.
            cmdEsent.Parameters.AddWithValue("$pfn", packageFullName);




            using (var reader = cmdEsent.ExecuteReader())
            {
                // With zero matching rows the loop body never runs. PackageID, DataValid and
                // PackageFullName then all keep the values they had before the call. With more
                // than one matching row, each row overwrites the fields and the last one read is
                // kept.
                while (reader.Read())
                {

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i);
                        switch (name)
                        {
                            case "_PackageID":
                                // This is the only place that sets DataValid to true. The int is
                                // cast to UInt32 in the default unchecked context, so a stored
                                // value of -1 would become 4294967295. Unlike the other columns,
                                // this read has no try, so a NULL or non-integer ID throws out of
                                // the method.
                                packageSqlData.PackageID = (UInt32) reader.GetInt32(i);
                                packageSqlData.DataValid = true;
                                break;
                            case "PackageFamily":
                                // Each remaining column has its own try, so a NULL or mistyped
                                // value leaves that field at its previous value and the rest of
                                // the row is still read.
                                try
                                {
                                    packageSqlData.Package_PackageFamily = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "Architecture":
                                try
                                {
                                    packageSqlData.Package_Architecture = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "PackageType":
                                try
                                {
                                    packageSqlData.Package_PackageType = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "IsInbox":
                                try
                                {
                                    packageSqlData.Package_IsInbox = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "Flags":
                                try
                                {
                                    packageSqlData.Package_Flags = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "Flags2":
                                try
                                {
                                    packageSqlData.Package_Flags2 = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "Capabilities":
                                try
                                {
                                    packageSqlData.Package_Capabilities = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "SignatureOrigin":
                                try
                                {
                                    packageSqlData.Package_SignatureOrigin = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "PackageOrigin":
                                try
                                {
                                    packageSqlData.Package_PackageOrigin = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "Enterprise":
                                try
                                {
                                    packageSqlData.Package_Enterprise = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "OSMinVersion":
                                try
                                {
                                    // The two OS version columns are read as 64-bit values and
                                    // cast to UInt64, so the full stored integer is kept. All
                                    // other numeric package columns are read through GetInt32.
                                    packageSqlData.Package_OSMinVersion = (UInt64)reader.GetInt64(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "OSMaxVersionTested":
                                try
                                {
                                    packageSqlData.Package_OSMaxVersionTested = (UInt64)reader.GetInt64(i);
                                }
                                catch
                                {
                                }
                                
                                break;
                            case "SourceBundle":
                                try
                                {
                                    packageSqlData.Package_SourceBundle = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    // Set only inside the row loop, after the columns, so the name is recorded
                    // only when at least one Package row matched.
                    packageSqlData.PackageFullName = packageFullName;
                }

            }
        }

        /// <summary>
        /// Lists the names of the package's properties. There is no outer try, so a query error
        /// here goes up to GetPackageData's handler and stops the reads that follow.
        /// </summary>
        private void Read_PackageProperty_Table(PackageSqlData packageSqlData, SqliteConnection connectionMachine, UInt32 PackageID)
        {
            // Each Read_ method builds its own command on the shared machine connection, and the
            // reader is disposed before the next method runs. That keeps one reader open on the
            // connection at a time.
            SqliteCommand cmdEsent = connectionMachine.CreateCommand();
            string strColumns = "_PackagePropertyID," + "Name";
            cmdEsent.CommandText = "SELECT " + strColumns
                              + " FROM PackageProperty " 
                              + "   WHERE Package = $pkgId ";

            cmdEsent.Parameters.AddWithValue("$pkgId", PackageID);

            using (var reader = cmdEsent.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A new object for each row, so values from a rejected row never leak into the
                    // next one.
                    PackagePropertySqlData packagePropertySqlData = new PackagePropertySqlData();

                    // Set when a read fails, and a row is kept only while it stays false. So a
                    // row with a NULL or non-text Name, or an unreadable ID, is dropped.
                    bool isInvalid = false;

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i);
                        switch (name)
                        {
                            case "_PackagePropertyID":
                                try
                                {
                                    // The ID is cast from int to UInt32, so a negative stored ID
                                    // wraps to a large unsigned value, just as in the Package
                                    // read.
                                    packagePropertySqlData.PackagePropertyID = (UInt32)reader.GetInt32(i);
                                }
                                catch
                                {
                                    isInvalid = true;
                                }
                                break;
                            case "Name":
                                try
                                {
                                    packagePropertySqlData.PropertyName = reader.GetString(i);
                                }
                                catch
                                {
                                    isInvalid = true;
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    if (!isInvalid)
                    {
                        packageSqlData.PackageSqlPropertyList.Add(packagePropertySqlData);
                    }

                }
            }

        }

        /// <summary>
        /// Reads the package's PackageExtension rows. NULL columns are skipped, so they leave their
        /// fields at the defaults of PackageExtensionSqlData. The try covers the whole reader, so a
        /// failed read in any row abandons that row and every later one. Rows already added are
        /// kept, and the caller gets no sign of the failure.
        /// </summary>
        private void Read_PackageExtension_Table(PackageSqlData packageSqlData, SqliteConnection connectionMachine, UInt32 PackageID)
        {
            SqliteCommand cmdEsent = connectionMachine.CreateCommand();
            string strColumns = "_PackageExtensionID," + "Category,Activation,HostId,Executable,Entrypoint,RuntimeType,StartPage,Flags,Parameters,CurrentDirectoryPath";
            cmdEsent.CommandText = "SELECT " + strColumns
                              + " FROM PackageExtension "
                              + "   WHERE Package = $pkgId ";
            cmdEsent.Parameters.AddWithValue("$pkgId", PackageID);

            try
            {
                using (var reader = cmdEsent.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Three states: null means the ID column has not been seen as non-NULL
                        // yet, and false means it has. Only false lets the row into the list, so a
                        // row whose ID is NULL is dropped.
                        bool? isInvalid = null;


                        PackageExtensionSqlData packageExtensionSqlData = new PackageExtensionSqlData();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string name = reader.GetName(i);

                            // A NULL column skips the switch entirely. That keeps GetString and
                            // GetInt32 from ever being called on a NULL value, and leaves the
                            // field untouched.
                            if (!reader.IsDBNull(i))
                                switch (name)
                                {
                                    case "_PackageExtensionID":
                                        // Set before the GetInt32 call. If that call throws, the
                                        // outer catch ends the whole read anyway, so the row is
                                        // never added.
                                        isInvalid = false;
                                        packageExtensionSqlData.PackageExtensionID = (UInt32)reader.GetInt32(i);
                                        break;
                                    case "Category":
                                        packageExtensionSqlData.Category = reader.GetString(i);
                                        break;
                                    case "Activation":
                                        // Read as Int64 and narrowed to UInt32 in the default
                                        // unchecked context, which keeps only the low 32 bits. For
                                        // example, 4294967297 (2^32 + 1) becomes 1.
                                        packageExtensionSqlData.Activation = (UInt32)reader.GetInt64(i);
                                        break;
                                    case "HostId":
                                        packageExtensionSqlData.HostId = reader.GetString(i);
                                        break;
                                    case "Executable":
                                        packageExtensionSqlData.Executable = reader.GetString(i);
                                        break;
                                    case "Entrypoint":
                                        packageExtensionSqlData.Entrypoint = reader.GetString(i);
                                        break;
                                    case "RuntimeType":
                                        packageExtensionSqlData.RuntimeType = reader.GetString(i);
                                        break;
                                    case "StartPage":
                                        packageExtensionSqlData.StartPage = reader.GetString(i);
                                        break;
                                    case "Flags":
                                        packageExtensionSqlData.Flags = (UInt32)reader.GetInt64(i);
                                        break;
                                    case "Parameters":
                                        packageExtensionSqlData.Parameters = reader.GetString(i);
                                        break;
                                    case "CurrentDirectoryPath":
                                        packageExtensionSqlData.CurrentDirectoryPath = reader.GetString(i);
                                        break;
                                    default:
                                        break;
                                }
                        }
                        // Compares with false, not with !isInvalid, because the flag is a nullable
                        // bool. A row that never set it (null) is left out.
                        if (isInvalid == false)
                        {
                            packageSqlData.PackageExtensionSqlList.Add(packageExtensionSqlData);
                        }
                    }

                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Reads the package's PackagePolicy rows as name, string value and number value. The row
        /// is kept when either _PackagePolicyID or ValueNumber is non-NULL. For example, a row with
        /// a NULL ID and ValueNumber 5 is kept with _PackagePolicyID unset, while a row where both
        /// are NULL is dropped even if Name is set.
        /// </summary>
        internal void Read_PackagePolicy_Table(PackageSqlData packageSqlData, SqliteConnection connectionMachine, UInt32 PackageID)
        {
            SqliteCommand cmdEsent = connectionMachine.CreateCommand();
            string strColumns = "_PackagePolicyID," + "Name,ValueString,ValueNumber";
            cmdEsent.CommandText = "SELECT " + strColumns
                              + " FROM PackagePolicy "
                              + "   WHERE Package = $pkgId ";
            cmdEsent.Parameters.AddWithValue("$pkgId", PackageID);

            try
            {
                using (var reader = cmdEsent.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Starts at null for each row, so whether a row is kept depends only on
                        // its own columns.
                        bool? isInvalid = null;


                        PackagePolicySqlData packagePolicySqlData = new PackagePolicySqlData();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string name = reader.GetName(i);

                            if (!reader.IsDBNull(i))
                                switch (name)
                                {
                                    case "_PackagePolicyID":
                                        isInvalid = false;
                                        packagePolicySqlData._PackagePolicyID = (uint)reader.GetInt32(i);
                                        break;
                                    case "Name":
                                        packagePolicySqlData.Name = reader.GetString(i);
                                        break;
                                    case "ValueString":
                                        packagePolicySqlData.ValueString = reader.GetString(i);
                                        break;
                                    case "ValueNumber":
                                        isInvalid = false;
                                        // Narrowed from Int64 to UInt32 in the default unchecked
                                        // context, so only the low 32 bits of a larger stored
                                        // number are kept.
                                        packagePolicySqlData.ValueNumber = (UInt32)reader.GetInt64(i);
                                        break;
                                    default:
                                        break;
                                }
                        }
                        if (isInvalid == false)
                        {
                            packageSqlData.PackagePolicySqlList.Add(packagePolicySqlData);
                        }
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the package's Application rows. Here each column read has its own try, so a column
        /// that fails to convert is skipped and the rest of the row is still read. Only an error
        /// from the reader itself reaches the outer catch, which ends the read and keeps the rows
        /// added so far.
        /// </summary>
        internal void Read_Application_Table(PackageSqlData packageSqlData, SqliteConnection connectionMachine, UInt32 PackageID)
        {
            SqliteCommand cmdEsent = connectionMachine.CreateCommand();
            string strColumns = "_ApplicationID," + "PackageRelativeApplicationId,ApplicationType,Subsystem,AppListEntry,VisualGroup,Executable,Entrypoint,CurrentDirectoryPath,Parameters";
            cmdEsent.CommandText = "SELECT " + strColumns
                              + " FROM Application " 
                              + "   WHERE Package = $pkgId ";
            cmdEsent.Parameters.AddWithValue("$pkgId", PackageID);

            try
            {
                using (var reader = cmdEsent.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        
                        ApplicationSqlData applicationSqlData = new ApplicationSqlData();
                        // The row is kept only when _ApplicationID was non-NULL. Each kept ID
                        // later drives one Read_ApplicationExtension_Table call in GetPackageData.
                        bool? isInvalid = null;

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            try
                            {
                                // GetName sits inside the per-column try as well, so an error
                                // there skips only this column.
                                string name = reader.GetName(i);
                                if (!reader.IsDBNull(i))
                                {
                                    switch (name)
                                    {
                                        case "_ApplicationID":
                                            isInvalid = false;
                                            // Cast from int to UInt32. This value is what
                                            // GetPackageData passes as the application filter for
                                            // the extension query.
                                            applicationSqlData._ApplicationID = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "PackageRelativeApplicationId":
                                            applicationSqlData.PackageRelativeApplicationId = reader.GetString(i);
                                            break;
                                        case "ApplicationType":
                                            applicationSqlData.ApplicationType = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "Subsystem":
                                            applicationSqlData.Subsystem = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "AppListEntry":
                                            applicationSqlData.AppListEntry = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "VisualGroup":
                                            applicationSqlData.VisualGroup = reader.GetString(i);
                                            break;
                                        case "Executable":
                                            applicationSqlData.Executable = reader.GetString(i);
                                            break;
                                        case "Entrypoint":
                                            applicationSqlData.Entrypoint = reader.GetString(i);
                                            break;
                                        case "CurrentDirectoryPath":
                                            applicationSqlData.CurrentDirectoryPath = reader.GetString(i);
                                            break;
                                        case "Parameters":
                                            applicationSqlData.Parameters = reader.GetString(i);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            catch 
                            {
                            }
                        }
                        // An application with no readable ID is left out here, so its extensions
                        // are never queried.
                        if (isInvalid == false)
                        {
                            packageSqlData.ApplicationSqlList.Add(applicationSqlData);
                        }

                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the ApplicationExtension rows of one application. GetPackageData calls it once per
        /// application, and each call appends to the shared list instead of replacing it. A row is
        /// kept when any of _ApplicationExtensionID, Flags or Subsystem is non-NULL. Any one of the
        /// three is enough.
        /// </summary>
        internal void Read_ApplicationExtension_Table(PackageSqlData packageSqlData, SqliteConnection connectionMachine, UInt32 _ApplicationID)
        {
            SqliteCommand cmdEsent = connectionMachine.CreateCommand();
            string strColumns = "_ApplicationExtensionID,"
                              + "Application,Category,Activation,HostId,Executable,Entrypoint,RuntimeType,StartPage,ResourceGroup,Flags,Subsystem,Parameters,CurrentDirectoryPath";
            cmdEsent.CommandText = "SELECT " + strColumns
                              + " FROM ApplicationExtension "
                              + "   WHERE Application = $appId ";
            // The application ID passed in is the only filter, so the rows from each call belong
            // to exactly one application.
            cmdEsent.Parameters.AddWithValue("$appId", _ApplicationID);

            try
            {
                using (var reader = cmdEsent.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ApplicationExtensionSqlData applicationExtensionSqlData = new ApplicationExtensionSqlData();
                        bool? isInvalid = null;

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            try
                            {
                                string name = reader.GetName(i);
                                if (!reader.IsDBNull(i))
                                {
                                    switch (name)
                                    {
                                        case "_ApplicationExtensionID":
                                            isInvalid = false;
                                            // This is the ID that GetPackageData later passes to
                                            // the per-category detail reads as the Extension
                                            // filter.
                                            applicationExtensionSqlData._ApplicationExtensionID = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "Application":
                                            // The owning application is taken from the row itself.
                                            // GetPackageData passes this stored value, not the
                                            // loop's application ID, to the detail reads.
                                            applicationExtensionSqlData.Application = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "Category":
                                            // GetPackageData's dispatch compares this text
                                            // exactly, so it must match one of the category
                                            // strings there, letter case included, for any detail
                                            // rows to be read.
                                            applicationExtensionSqlData.Category = reader.GetString(i);
                                            break;
                                        case "Activation":
                                            applicationExtensionSqlData.Activation = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "HostId":
                                            applicationExtensionSqlData.HostId = reader.GetString(i);
                                            break;
                                        case "Executable":
                                            applicationExtensionSqlData.Executable = reader.GetString(i);
                                            break;
                                        case "Entrypoint":
                                            applicationExtensionSqlData.Entrypoint = reader.GetString(i);
                                            break;
                                        case "RuntimeType":
                                            applicationExtensionSqlData.RuntimeType = reader.GetString(i);
                                            break;
                                        case "StartPage":
                                            applicationExtensionSqlData.StartPage = reader.GetString(i);
                                            break;
                                        case "ResourceGroup":
                                            applicationExtensionSqlData.ResourceGroup = reader.GetString(i);
                                            break;
                                        case "Flags":
                                            // Flags and Subsystem also mark the row as kept, so a
                                            // row that has one of them but a NULL extension ID
                                            // still goes into the list.
                                            isInvalid = false;
                                            applicationExtensionSqlData.Flags = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "Subsystem":
                                            isInvalid = false;
                                            applicationExtensionSqlData.Subsystem = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "Parameters":
                                            applicationExtensionSqlData.Parameters = reader.GetString(i);
                                            break;
                                        case "CurrentDirectoryPath":
                                            applicationExtensionSqlData.CurrentDirectoryPath = reader.GetString(i);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            catch
                            {
                            }

                        }
                        if (isInvalid == false)
                        {
                            packageSqlData.ApplicationExtensionSqlList.Add(applicationExtensionSqlData);
                        }

                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the AppExecutionAlias rows that belong to one application extension. The table is
        /// filtered only on Extension. The application ID is not read from the table: it comes from
        /// the caller and is stamped on every row. Results go into one package-wide alias list.
        /// </summary>
        internal void Read_AppExecutionAlias_Table(PackageSqlData packageSqlData, SqliteConnection connectionMachine, UInt32 _ApplicationID, UInt32 _ApplicationExtensionID)
        {
            SqliteCommand cmdEsent = connectionMachine.CreateCommand();
            string strColumns = "_AppExecutionAliasID,"
                              + "Alias,Extension,Flags";
            cmdEsent.CommandText = "SELECT " + strColumns
                              + " FROM AppExecutionAlias "
                              + "   WHERE Extension = $ExtId ";
            // Binds the extension ID that GetPackageData took from an ApplicationExtension row
            // whose Category was the execution-alias category.
            cmdEsent.Parameters.AddWithValue("$ExtId", _ApplicationExtensionID);

            try
            {
                using (var reader = cmdEsent.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ApplicationExtAppExecutionAliasSqlData applicationExtAppExecutionAliasSqlData = new ApplicationExtAppExecutionAliasSqlData();
                        // Assigned before the column loop, so every kept row carries the owning
                        // application even if its other columns fail to read.
                        applicationExtAppExecutionAliasSqlData.Application = _ApplicationID;
                        bool? isInvalid = null;

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            try
                            {
                                string name = reader.GetName(i);
                                if (!reader.IsDBNull(i))
                                {
                                    switch (name)
                                    {
                                        case "_AppExecutionAliasID":
                                            // Only a non-NULL alias ID marks the row as kept. A
                                            // row with an alias name but a NULL ID is dropped.
                                            isInvalid = false;
                                            applicationExtAppExecutionAliasSqlData._AppExecutionAliasID = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "Alias":
                                            applicationExtAppExecutionAliasSqlData.Alias = reader.GetString(i);
                                            break;
                                        case "Extension":
                                            applicationExtAppExecutionAliasSqlData.Extension = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "Flags":
                                            applicationExtAppExecutionAliasSqlData.Flags = (UInt32)reader.GetInt32(i);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            catch
                            {
                            }

                        }
                        if (isInvalid == false)
                        {
                            packageSqlData.ApplicationExtAppExecutionAliasSqlList.Add(applicationExtAppExecutionAliasSqlData);
                        }

                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the AppService rows of one application extension, keeping each service's name and
        /// its Extension link. It follows the same rules as the alias read: the caller supplies the
        /// application ID, only a non-NULL _AppServiceID keeps a row, and a failing column skips
        /// only that column.
        /// </summary>
        internal void Read_AppService_Table(PackageSqlData packageSqlData, SqliteConnection connectionMachine, UInt32 _ApplicationID, UInt32 _ApplicationExtensionID)
        {
            SqliteCommand cmdEsent = connectionMachine.CreateCommand();
            string strColumns = "_AppServiceID,"
                              + "Name,Extension";
            cmdEsent.CommandText = "SELECT " + strColumns
                              + " FROM AppService "
                              + "   WHERE Extension = $ExtId ";
            cmdEsent.Parameters.AddWithValue("$ExtId", _ApplicationExtensionID);

            try
            {
                using (var reader = cmdEsent.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ApplicationExtServiceSqlData applicationExtServiceSqlData = new ApplicationExtServiceSqlData();
                        // Lets consumers of the package-wide service list group services by
                        // application, since the AppService table has no application column of its
                        // own.
                        applicationExtServiceSqlData.Application = _ApplicationID;
                        bool? isInvalid = null;

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            try
                            {
                                string name = reader.GetName(i);
                                if (!reader.IsDBNull(i))
                                {
                                    switch (name)
                                    {
                                        case "_AppServiceID":
                                            isInvalid = false;
                                            applicationExtServiceSqlData._AppServiceID = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "Name":
                                            applicationExtServiceSqlData.Name = reader.GetString(i);
                                            break;
                                        case "Extension":
                                            // The Extension read from the row should equal the
                                            // bound $ExtId, since the WHERE clause filters on it.
                                            // It is stored as read.
                                            applicationExtServiceSqlData.Extension = (UInt32)reader.GetInt32(i);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            catch
                            {
                            }

                        }
                        if (isInvalid == false)
                        {
                            packageSqlData.ApplicationExtServiceSqlList.Add(applicationExtServiceSqlData);
                        }

                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the FileTypeAssociation rows of one application extension, keeping file type,
        /// content type, ProgID and the Extension link. Rows from every file-type extension of
        /// every application end up in one list. Each row's Application field tells them apart.
        /// </summary>
        internal void Read_FileTypeAssociation_Table(PackageSqlData packageSqlData, SqliteConnection connectionMachine, UInt32 _ApplicationID, UInt32 _ApplicationExtensionID)
        {
            SqliteCommand cmdEsent = connectionMachine.CreateCommand();
            string strColumns = "_FileTypeAssociationID,"
                              + "FileType,ContentType,Extension,ProgID";
            cmdEsent.CommandText = "SELECT " + strColumns
                              + " FROM FileTypeAssociation "
                              + "   WHERE Extension = $ExtId ";
            // Binds the extension ID of an ApplicationExtension row whose Category was the
            // file-type-association category.
            cmdEsent.Parameters.AddWithValue("$ExtId", _ApplicationExtensionID);

            try
            {
                using (var reader = cmdEsent.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ApplicationExtFileTypeAssociationSqlData applicationExtFileTypeAssociationSqlData = new ApplicationExtFileTypeAssociationSqlData();
                        applicationExtFileTypeAssociationSqlData.Application = _ApplicationID;
                        bool? isInvalid = null;

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            try
                            {
                                string name = reader.GetName(i);
                                if (!reader.IsDBNull(i))
                                {
                                    switch (name)
                                    {
                                        case "_FileTypeAssociationID":
                                            // The row is kept once this ID is non-NULL, even if
                                            // FileType or ContentType below is NULL and stays
                                            // unset.
                                            isInvalid = false;
                                            applicationExtFileTypeAssociationSqlData._FileTypeAssociationID = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "FileType":
                                            applicationExtFileTypeAssociationSqlData.FileType = reader.GetString(i);
                                            break;
                                        case "ContentType":
                                            applicationExtFileTypeAssociationSqlData.ContentType = reader.GetString(i);
                                            break;
                                        case "Extension":
                                            applicationExtFileTypeAssociationSqlData.Extension = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "ProgID":
                                            applicationExtFileTypeAssociationSqlData.ProgID = reader.GetString(i);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            catch
                            {
                            }

                        }
                        if (isInvalid == false)
                        {
                            packageSqlData.ApplicationExtFileTypeAssociationSqlList.Add(applicationExtFileTypeAssociationSqlData);
                        }

                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the Protocol rows of one application extension: protocol name, ReturnResults
        /// number, ProgID and Extension link. Like the other detail reads, it swallows every error,
        /// so a failure just yields fewer protocol rows.
        /// </summary>
        internal void Read_Protocol_Table(PackageSqlData packageSqlData, SqliteConnection connectionMachine, UInt32 _ApplicationID, UInt32 _ApplicationExtensionID)
        {
            SqliteCommand cmdEsent = connectionMachine.CreateCommand();
            string strColumns = "_ProtocolID,"
                              + "ProtocolName,ReturnResults,Extension,ProgID";
            cmdEsent.CommandText = "SELECT " + strColumns
                              + " FROM Protocol "
                              + "   WHERE Extension = $ExtId ";
            cmdEsent.Parameters.AddWithValue("$ExtId", _ApplicationExtensionID);

            try
            {
                using (var reader = cmdEsent.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ApplicationExtProtocolSqlData applicationExtProtocolSqlData = new ApplicationExtProtocolSqlData();
                        // The protocol table carries no application reference, so the caller's
                        // application ID is copied onto each row here.
                        applicationExtProtocolSqlData.Application = _ApplicationID;
                        bool? isInvalid = null;

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            try
                            {
                                string name = reader.GetName(i);
                                if (!reader.IsDBNull(i))
                                {
                                    switch (name)
                                    {
                                        case "_ProtocolID":
                                            isInvalid = false;
                                            applicationExtProtocolSqlData._ProtocolID = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "ProtocolName":
                                            applicationExtProtocolSqlData.ProtocolName = reader.GetString(i);
                                            break;
                                        case "ReturnResults":
                                            // Read as a 32-bit integer and cast to UInt32, so a
                                            // negative stored value would wrap to a large unsigned
                                            // one.
                                            applicationExtProtocolSqlData.ReturnResults = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "Extension":
                                            applicationExtProtocolSqlData.Extension = (UInt32)reader.GetInt32(i);
                                            break;
                                        case "ProgID":
                                            applicationExtProtocolSqlData.ProgID = reader.GetString(i);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            catch
                            {
                            }

                        }
                        if (isInvalid == false)
                        {
                            packageSqlData.ApplicationExtProtocolSqlList.Add(applicationExtProtocolSqlData);
                        }

                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills spcSqlDataList with every row of SharedPackageContainer on the machine, with no
        /// package filter. It then attaches each SharedPackageContainerPackageFamily row to the
        /// container whose ID it references. The two queries sit in separate try blocks, and errors
        /// from each are swallowed.
        /// </summary>
        internal void Read_SharedPackageContainer_Tables(List<SpcSqlData> spcSqlDataList, SqliteConnection connectionMachine)
        {
            // Empties the caller's list first, so it holds only this read's containers. A caller
            // that passes a list it still needs loses that list's contents.
            spcSqlDataList.Clear();


            // The container query has no WHERE clause, so every container in the machine
            // repository is returned.
            SqliteCommand cmdSpc = connectionMachine.CreateCommand();
            string strColumns = "_SharedPackageContainerID, Id, Name, User";
            cmdSpc.CommandText = "SELECT " + strColumns +
                                "   FROM SharedPackageContainer ";
            try
            {
                using (var readerSpc = cmdSpc.ExecuteReader())
                {
                    while (readerSpc.Read())
                    {
                        SpcSqlData spcSqlData = new SpcSqlData();
                        // Starts at null for each row, and only a non-NULL
                        // _SharedPackageContainerID sets it to false. So a container with a NULL
                        // ID is never added.
                        bool? isInvalid = null;

                        // A column that fails to read sets isInvalid to true. Because
                        // later ID reads in the same row only set it to false when they come after
                        // the failure, whether a partly bad row is kept depends on the column
                        // order.
                        for (int i = 0; i < readerSpc.FieldCount; i++)
                        {
                            try
                            {
                                string name = readerSpc.GetName(i);
                                if (!readerSpc.IsDBNull(i))
                                {
                                    switch (name)
                                    {
                                        case "_SharedPackageContainerID":
                                            isInvalid = false;
                                            // Stored as int, unlike the package reads, with no
                                            // unsigned cast. The family rows below are matched
                                            // against this value.
                                            spcSqlData._SharedPackageContainerID = readerSpc.GetInt32(i);
                                            break;
                                        case "Id":
                                            spcSqlData.Id = readerSpc.GetString(i);
                                            break;
                                        case "Name":
                                            spcSqlData.Name = readerSpc.GetString(i);
                                            break;
                                        case "User":
                                            spcSqlData.User = readerSpc.GetInt32(i);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            catch
                            {
                                isInvalid = true;
                            }


                        }
                        if (isInvalid == false)
                        {
                            spcSqlDataList.Add(spcSqlData);
                        }
                    }

                }
            }
            catch
            {
            }



            // Runs even if the container query failed. In that case spcSqlDataList is empty, and
            // every family row is read but attached to nothing.
            SqliteCommand cmdSpcPf = connectionMachine.CreateCommand();
            // "*" returns every column of the table. The switch keeps only the four names it lists
            // and ignores the rest.
            string strColumnsSpcPf = "*";
            cmdSpcPf.CommandText = "SELECT " + strColumnsSpcPf +
                                "   FROM SharedPackageContainerPackageFamily ";
            try
            {
                using (var readerSpcPf = cmdSpcPf.ExecuteReader())
                {
                    while (readerSpcPf.Read())
                    {
                        SpcPackageSqlData spcPackageSqlData = new SpcPackageSqlData();
                        // Row state is tracked the same way as for containers. Here a family row
                        // is kept only if its own ID was read and no later column failed.
                        bool? isInvalid = null;

                        for (int i = 0; i < readerSpcPf.FieldCount; i++)
                        {
                            try
                            {
                                string name = readerSpcPf.GetName(i);
                                if (!readerSpcPf.IsDBNull(i))
                                {
                                    switch (name)
                                    {
                                        case "_SharedPackageContainerPackageFamilyID":
                                            isInvalid = false;
                                            spcPackageSqlData._SharedPackageContainerPackageFamilyID = readerSpcPf.GetInt32(i);
                                            break;
                                        case "SharedPackageContainer":
                                            // This is the container ID the row belongs to. It is
                                            // compared below with each container's
                                            // _SharedPackageContainerID.
                                            spcPackageSqlData.SharedPackageContainer = readerSpcPf.GetInt32(i);
                                            break;
                                        case "PackageFamilyName":
                                            spcPackageSqlData.PackageFamilyName = readerSpcPf.GetString(i);
                                            break;
                                        case "Index":
                                            spcPackageSqlData.Index = readerSpcPf.GetInt32(i);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            catch
                            {
                                isInvalid = true;
                            }


                        }
                        // A family row whose container ID is not in the list is dropped.
                        if (isInvalid == false)
                        {
                            // Linear search over all containers for each family row, so the work
                            // grows with containers times rows. For example, a family row whose
                            // SharedPackageContainer is 3 is added to the container whose
                            // _SharedPackageContainerID is 3. If two containers shared that ID,
                            // the same object would be added to both.
                            foreach (var spc in spcSqlDataList)
                            {
                                if (spc._SharedPackageContainerID == spcPackageSqlData.SharedPackageContainer)
                                {
                                    spc.SpcPackageSqlDataList.Add(spcPackageSqlData);
                                }
                            }

                        }
                    }

                }
            }
            catch
            {
            }

        }

    }


}
