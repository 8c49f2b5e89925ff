/*
 * Reads mesh blobs from the database, exposes the connection parameters, and runs a shared
 * multiuser session: each person's position and colour live in PersonsInfo, and chat lives in
 * MultiuserChat. Chat polling is incremental: GetChatMessages returns the highest message id it
 * saw, and the caller passes that back as nFromMsg on the next call. UpdatePersonInfo writes
 * presence rows through a stored procedure, GetPersonsInfo reads them back with each person's
 * latest message, and LogoutPerson deletes them. Undo and renaming the library database are here
 * as well. Several methods catch every exception and return null, 0 or the unchanged cursor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using FLib;
using SyleVik;
using NExtensions;
using ModelStudio.Graphics3D;
using System.Linq;
using LightweightDataAccess;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Copies a mesh blob into destStream and returns its base point. Detail level 0 reads the
        /// full Mesh column, and any other level reads LoDetailMesh joined to Mesh to get the base
        /// point. When no row matches, nothing is written and the base is the origin.
        /// </summary>
        void Download3DMesh(int nMeshId, int nDetailLevel, Stream destStream, out CSVectorD3 ptBase)
        {
            string strQuery;
            if (nDetailLevel != 0)
            {
                strQuery = String.Format("SELECT Data,Base_X,Base_Y,Base_Z FROM LoDetailMesh inner join Mesh M on M.idMesh=LoDetailMesh.idMesh WHERE LoDetailMesh.idMesh={0} AND LoDetailMesh.nLevel={1}",
                    nMeshId, nDetailLevel);
            }
            else
            {
                strQuery = String.Format("SELECT Mesh,Base_X,Base_Y,Base_Z FROM Mesh WHERE idMesh={0}", nMeshId);
            }

            using (DbCommandInfo cMd = CreateDbCommand(strQuery, true))
            using (DbDataReader cQ = cMd.ExecuteReader())
            {
                if (cQ.Read())
                {
                    // Reads the blob in 512-byte chunks, and a full chunk means more may follow.
                    // Example: a 1200-byte blob gives reads of 512, 512 and 176, and the final
                    // Write sends the 176. A blob of exactly 1024 bytes ends with a read of 0 and
                    // a zero-length final write.
                    int nBufLength = 0x200;
                    byte[] buffByte = new byte[nBufLength];
                    int nPos = 0;

                    long nStoredCount = cQ.GetBytes(0, nPos, buffByte, 0, nBufLength);
                    while (nStoredCount == nBufLength)
                    {
                        destStream.Write(buffByte, 0, nBufLength);
                        nPos += nBufLength;
                        nStoredCount = cQ.GetBytes(0, nPos, buffByte, 0, nBufLength);
                    }

                    destStream.Write(buffByte, 0, (int)nStoredCount);

                    ptBase = new CSVectorD3(cQ.GetDouble(1), cQ.GetDouble(2), cQ.GetDouble(3));
                }
                else
                    ptBase = CSVectorD3.Origin;
            }
        }

        public string[] GetConnectionProperties()
        {
            // FromParameters passes the connection parts to cbGetConnection, which leaves slot 4
            // null; that slot is filled here with the server type. The order is host, database,
            // user, password, server type.
            string[] s = Dbcp.FromParameters<string[]>(cbGetConnection);
            s[4] = Dbcp.ServerType.ToString();
            return s;
        }

        static string[] cbGetConnection(SyleVik.DbServerHost host, SyleVik.DbServerPort port, SyleVik.DbName dbname, SyleVik.DbUser usr, 
            SyleVik.DbPassword pwd)
        {
            string[] s = new string[5]
            {
                host.ToString(),
                dbname.ToString(),
                usr.ToString(),
                pwd.ToString(),
                null
            };
            return s;
        }

        public List<string[]> GetPersonsList()
        {
            try
            {
                // Each row becomes {idSysUser, displayName, UserColor} as strings. Any error
                // returns null, not an empty list.
                return
                    CurrentDbContext.QuerySet(
                        db => db.PersonsInfo,
                        (dynamic row) => new string[3]
                        { 
                            ((int)row.idSysUser).ToString(), 
                            row.displayName, 
                            ((int)row.UserColor).ToString()
                        }, 
                        rows => rows.ToList());
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public int GetChatMessages(int nFromMsg, List<string> newMessages)
        {
            // Starts at nFromMsg, so the caller's cursor stays the same when no newer message
            // exists or the query fails.
            int nRetFrom = nFromMsg;
            try
            {
                // Selects broadcasts (idUserDest <= 0), messages addressed to the current user and
                // messages the user sent, but only those with ids above nFromMsg.
                string strMsgQuery = String.Format("select C.msgText, C.idMsg, C.date, P.displayName, U.Name, C.idUserDest " +
                "from MultiuserChat C " +
                "left join PersonsInfo P on P.idSysUser = C.idSysUser " +
                "left join SysUsers U on U.idSysUser = C.idSysUser " +
                "where (C.idUserDest <= 0 OR C.idUserDest = {0} OR C.idSysUser = {0}) " +
                "AND idMsg > {1}", 
                CurrentUser, nFromMsg.ToString());
                using (DbCommandInfo cMdMessages = CreateDbCommand(strMsgQuery))
                using (DbDataReader cQ = cMdMessages.ExecuteReader())
                    while (cQ.Read())
                    {
                        // Uses the PersonsInfo display name when present, and otherwise the
                        // SysUsers name, because the left join yields null when there is no person
                        // row.
                        string strUser = cQ.GetString(4);
                        if (!cQ.IsDBNull(3))
                            strUser = cQ.GetString(3);
                        // Each entry has the form "[P]date|user%*%text", where the P prefix
                        // appears only when idUserDest is positive.
                        newMessages.Add(
                            String.Format("{0}{1}|{2}%*%{3}",
                                cQ.GetInt32(5) <= 0 ? String.Empty : "P", //Personal message flag
                                cQ.GetDateTime(2).ToString(), 
                                strUser, cQ.GetString(0)));
                        // Keeps the largest idMsg rather than the last row's id, because the query
                        // has no ORDER BY.
                        if (cQ.GetInt32(1) > nRetFrom)
                            nRetFrom = cQ.GetInt32(1);
                    }
            }
            catch (Exception e)
            {
            }

            return nRetFrom;
        }

        public IEnumerable<object[]> GetPersonsInfo()
        {
            // The subquery keeps each sender's highest idMsg, so columns 9 and 10 hold that
            // person's latest message and its destination, or DBNull if they have sent none.
            string strPersonsInfoQuery = "select P.idSysUser, Position_X, Position_Y, Position_Z, LookAt_X, LookAt_Y, LookAt_Z, UserColor, displayName, C.msgText, C.idUserDest from PersonsInfo P "+
                "left join (select * from MultiuserChat where idMsg in (SELECT MAX(idMsg) FROM MultiuserChat group by idSysUser)) C "+
                "on P.idSysUser=C.idSysUser";

            using (DbCommandInfo cMdPI = CreateDbCommand(strPersonsInfoQuery, true))
            using (DbDataReader cQ = cMdPI.ExecuteReader())
                while (cQ.Read())
                {
                    object[] retVal = new object[]{ cQ.GetValue(0), cQ.GetValue(1), cQ.GetValue(2), cQ.GetValue(3), cQ.GetValue(4), cQ.GetValue(5), cQ.GetValue(6), 
                    cQ.GetValue(7), cQ.GetValue(8), cQ.GetValue(9), cQ.GetValue(10) };

                    // As an iterator, the method runs the query only when enumeration starts. The
                    // command and reader stay open until enumeration ends or the enumerator is
                    // disposed.
                    yield return retVal;
                }
        }

        public void LogoutPerson()
        {
            // Deletes the current user's presence row, so other clients stop showing that user.
            CurrentDbContext.Table(DataExtensions.DefaultTimeout).PersonsInfo.Delete(idSysUser: CurrentUser);
        }

        public void UpdatePersonInfo(string strDisplayName, double fPosX, double fPosY, double fPosZ, double fLookAtX, double fLookAtY, double fLookAtZ,
                int nColor)
        {
            // Sends the display name, camera position, look-at point and colour for the current
            // user to spUpdatePersonInfo.
            Connection.SP().spUpdatePersonInfo(idUser: CurrentUser, displayName: strDisplayName, posX: fPosX, posY: fPosY, posZ: fPosZ,
                lookAtX: fLookAtX, lookAtY: fLookAtY, lookAtZ: fLookAtZ, color: nColor);
        }

        public int AppendChatMessage(string strMsg, int nDestPerson)
        {
            try
            {
                // IndexOf > 0 matches the phrase only after the first character. Such a message is
                // not stored; instead it deletes every chat row and returns 0.
                if (strMsg.IndexOf("clean chat") > 0)
                {
                    Connection.Table().MultiuserChat.Delete();
                    return 0;
                }

                int idMsgAdded = 0;
                // The new message id comes back through the stored procedure's output parameter.
                // Any failure returns 0.
                SPOut(0).spAddChatMessage(idUser: CurrentUser, msgText: strMsg, idDestUser: nDestPerson).idMsgAdded.Out(ref idMsgAdded);

                return idMsgAdded;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        public void SimulateException()
        {
            try
            {
                // Builds a nested chain, an outer exception wrapping an AggregateException that
                // wraps two ArgumentExceptions, so ReportError gets a multi-level error to handle.
                throw new Exception("Simulated exception",
                                    new AggregateException("Aggregate simulated exception",
                                                            new ArgumentException("Inner simulated exception 1",
                                                                                  new ArgumentException("Inner simulated exception 2"))));
            }
            catch (Exception x)
            {
                ReportError(x);
            }
        }

        public bool Undo()
        {
            bool blocked = false;
            // Runs spUndo inside a transaction through doTrans. Its blocked output flag is
            // inverted, so true means the undo went ahead.
            doTrans(txn => txn.SPOut().spUndo().blocked.Out(ref blocked));
            return !blocked;
        }

        public void RenameLibrary(DbName newName)
        {
            // Works on a copy of the connection parameters, because Disconnect drops the current
            // connection.
            var newDbcp = Dbcp.Copy(Dbcp.UseOdbcForMSSQL);
            try
            {
                // Drops this library's connection first, and the rename then runs over a separate
                // connection to the server's master database.
                Disconnect(true, true);

                using (DbConnectionInfo conn = newDbcp.CreateConnection())
                {
                    conn.ConnectionString = (string)newDbcp.MakeConnectionString(new DbName((Str)DataExtensions.MasterDatabase[newDbcp.ServerType]));
                    conn.Open();
                    // Only MSSQL and PGSQL get a rename statement. Other server types skip it and
                    // still reconnect under the new name.
                    switch (newDbcp.ServerType)
                    {
                        case EServerType.MSSQL:
                            "alter database \"{0}\" modify name = \"{1}\"".With(newDbcp.Database, newName).NonQuery(conn.Command);
                            break;

                        case EServerType.PGSQL:
                            "alter database \"{0}\" rename to \"{1}\"".With(newDbcp.Database, newName).NonQuery(conn.Command);
                            break;
                    }
                }

                newDbcp.Database = newName;

                Connect(newDbcp);
            }

            catch (Exception ex)
            {
                ReportError(ex);
                // If the rename itself failed, newDbcp still holds the old database name, so this
                // reconnects to the unchanged database.
                Connect(newDbcp);
            }
        }
    }
}
