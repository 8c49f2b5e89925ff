/*
 * Keeps the current user's rows in database groups flagged as Active Directory groups in step with
 * their real AD membership, and reads the user's private property values.
 * DoUpdateCurrentUserGroupMembership loads the flagged groups as name/id pairs and asks
 * checkActiveDirectoryGroupsForUser which of them contain the user. It then deletes and reinserts
 * the user's rows in one transaction. Names are split by getADItemName, the user and each group
 * are found by LDAP search and re-read by GUID, and nested groups are walked with a visited set.
 * The property getters share the lazily filled m_userProperties cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing.Imaging;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Transactions;
using System.Windows.Forms;
using LightweightDataAccess;


namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region User-private tables in SysUserPropertyValues

        // Приватные настройки пользователя для текущего сервера

        #region Active directory


        private void DoUpdateCurrentUserGroupMembership()
        {
            // A failure in the AD lookup or in the transaction goes to ReportError instead of
            // propagating, so a failed sync leaves the caller running with the old membership
            // rows.
            try
            {
                // Each group marked IsActiveDirectoryGroup becomes a pair of SysName, which is
                // used as the AD group name, and idSysGroup, which is the id written back into
                // SysGroupUsers.
                var groups =
                     CurrentDbContext.QuerySet(
                         db =>
                         db.SysGroups.Where(IsActiveDirectoryGroup: true),
                         row =>
                         new KeyValuePair<string, int>(row.SysName, row.idSysGroup), 
                         rows => rows.ToList()
                         );
                // The AD query runs before the transaction begins, so an unknown domain or user
                // ends the sync here without touching SysGroupUsers.
                var ActiveDirectoryGroupsToInsert = checkActiveDirectoryGroupsForUser(UserDisplayName, groups);

            try
                {

                    // The delete and the inserts share one transaction, so membership is replaced
                    // as a whole: either the old rows remain or the full new set is written.
                    BeginTransaction();

                    // Удалить из группы всех пользователей, относительно которых признак установлен сервером
                    LightweightDataAccess.DataExtensions.NonQuery(string.Format(
                        @"
delete from SysGroupUsers 
    /*pg
    sgu1 --*/


    --/*ms
    from --*/

    /*pg
    using --*/
    
    SysGroupUsers sgu2
    inner join SysGroups on sgu2.idSysGroup = SysGroups.idSysGroup 
    where   

    /*pg
        sgu1.idSysGroup = sgu2.idSysGroup  AND  sgu1.idSysUser = sgu2.idSysUser AND
    --*/

        sgu2.idSysUser = {0} AND SysGroups.IsActiveDirectoryGroup = 
    
    --/*ms
    1 --*/

    /*pg
    true --*/
    ;", mUserId), Command);
                    
                
                    // добавить занового в группу результирующий список групп для текущего пользователя
                    foreach (var gr in ActiveDirectoryGroupsToInsert)
                    {
                        // Each matched group gets one SysGroupUsers row; an empty match list
                        // leaves the user in no AD-flagged group at all.
                        CurrentDbContext.Table(DataExtensions.DefaultTimeout).SysGroupUsers.Insert(idSysUser: mUserId, idSysGroup: gr.Value);
                    }

                    CommitTransaction();
                }
                catch (Exception e)
                {
                    // If the delete or any insert fails, the transaction is rolled back and the
                    // exception is rethrown to the outer handler, which reports it.
                    RollbackTransaction();
                    throw e;
                }
            }
            catch (Exception e)
            {
                ReportError(e);
            }
        }

        /// <summary>
        /// Has no logic of its own and simply runs the sync.
        /// </summary>
        private void UpdateCurrentUserGroupMembership()
        {
            DoUpdateCurrentUserGroupMembership();
        }

        public static string getADItemName(string strFullUserName, out System.DirectoryServices.ActiveDirectory.Domain RootDomain)
        {
            int index = strFullUserName.LastIndexOf('\\');
          
            string strUserName;
            if (index < 0)
            {
                strUserName = strFullUserName;
                RootDomain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
                // Following Parent up to the root means an unqualified name is searched from the
                // root domain's directory entry.
                while (RootDomain.Parent != null)
                {
                    RootDomain = RootDomain.Parent;
                }
            }
            else
            {
                
               strUserName = strFullUserName.Substring(index + 1);
               string strDomainName = strFullUserName.Substring(0, index);

                try
                {
                    // If the named domain can't be reached, the failure is rethrown with a message
                    // naming the domain and the full name, and the original exception is kept as
                    // the inner exception.
                    RootDomain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, strDomainName));
                }
                catch (Exception ex)
                {
                    throw new Exception($"Домен {strDomainName} не существует или недоступен для пользователя {strFullUserName}." + Environment.NewLine + ex.Message, ex);
                    
                }
            }

            return strUserName;
        }

        /// <summary>
        /// Escapes the LDAP filter characters backslash, asterisk, parentheses and NUL as a
        /// backslash plus two hex digits, so "a*b" becomes "a\2ab" and matches literally rather
        /// than as a wildcard. Null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the entries of groupNames, with their ids, whose AD group contains the user
        /// directly or through nested groups, in groupNames order. It throws if the user is not
        /// found by sAMAccountName or cannot be re-read by GUID. A configured group that can't be
        /// found is left out rather than raising an error.
        /// </summary>
        public static List<KeyValuePair<string, int>> checkActiveDirectoryGroupsForUser(string strFullUserName, List<KeyValuePair<string, int>> groupNames)
        {

            System.DirectoryServices.ActiveDirectory.Domain RootDomain;
            string strUserName = getADItemName(strFullUserName, out RootDomain);

            List<KeyValuePair<string, int>> rv = new List<KeyValuePair<string, int>>();

            using (System.DirectoryServices.DirectoryEntry de = RootDomain.GetDirectoryEntry())
            {
                using (System.DirectoryServices.DirectorySearcher adSearcher = new System.DirectoryServices.DirectorySearcher())
                {
                    adSearcher.SearchRoot = de;
                    adSearcher.Filter = "(samaccountname=" + EscapeLdapFilterValue(strUserName) + ")";

                    var sr = adSearcher.FindOne();
                    if (sr == null)
                    {
                        throw new Exception($"Пользователь {strFullUserName} не найден.");
                    }

                    using (System.DirectoryServices.DirectoryEntry user = sr.GetDirectoryEntry())
                    {
                        using (System.DirectoryServices.AccountManagement.PrincipalContext pc = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain, RootDomain.Name))
                        {
                            // The search result gives a DirectoryEntry, and looking up its GUID in
                            // a PrincipalContext on the same domain yields a UserPrincipal whose
                            // Sid the member walk can compare.
                            var foundread = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(pc, System.DirectoryServices.AccountManagement.IdentityType.Guid, user.Guid.ToString());

                            if (foundread == null)
                            {
                                throw new Exception($"Ошибка поиска пользователя {strFullUserName} в домене {RootDomain.Name} по GUID {user.Guid.ToString()}.");
                            }

                            // Each configured group is checked separately, with its own group
                            // lookup and a fresh visited set.
                            foreach (var grp in groupNames)
                            {
                                if (isUserInADGroup(foundread, grp.Key)) rv.Add(grp);
                            }
                        }
                    }
                }

            }

            return rv;
        }

        /// <summary>
        /// Resolves the group through findGroup and returns false when it is missing. This method
        /// owns the PrincipalContext and GroupPrincipal handed back and disposes both.
        /// </summary>
        private static bool isUserInADGroup(System.DirectoryServices.AccountManagement.UserPrincipal user, string grpName)
        {
            System.DirectoryServices.AccountManagement.GroupPrincipal filterGroup;
            System.DirectoryServices.AccountManagement.PrincipalContext pContext;
            if (!findGroup(grpName, out pContext, out filterGroup)) return false;

            using (pContext)
            {
                if (filterGroup == null)
                {
                    return false;
                }

                using (filterGroup)
                {
                    var visitedGroups = new Dictionary<SecurityIdentifier, string>();
                    return isUserInADGroup(user, filterGroup, ref visitedGroups);
                }
            }

        }

        /// <summary>
        /// Searches grp.Members depth first. A user member matches when its Sid equals the user's
        /// Sid, and a group member is searched recursively. Each group's SID is recorded before its
        /// members are read, so a group reached twice, including a cycle where A contains B and B
        /// contains A, returns false the second time instead of recursing forever.
        /// </summary>
        private static bool isUserInADGroup(System.DirectoryServices.AccountManagement.UserPrincipal user,
            System.DirectoryServices.AccountManagement.GroupPrincipal grp,
            ref Dictionary<SecurityIdentifier, string> visitedGroups)
        {
            if (visitedGroups.ContainsKey(grp.Sid)) return false;
            visitedGroups.Add(grp.Sid, grp.Name);

            foreach (System.DirectoryServices.AccountManagement.Principal childGroup in grp.Members)
            {
                if (childGroup is System.DirectoryServices.AccountManagement.UserPrincipal)
                {
                    // Other users are skipped, and the first match returns at once without reading
                    // the remaining members.
                    if (childGroup.Sid != user.Sid) continue;
                    return true;
                }

                if (childGroup is System.DirectoryServices.AccountManagement.GroupPrincipal &&
                    isUserInADGroup(user, (System.DirectoryServices.AccountManagement.GroupPrincipal) childGroup,
                        ref visitedGroups))
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Finds an object with objectCategory=group and the given sAMAccountName under the domain
        /// from getADItemName, then re-reads it as a GroupPrincipal by GUID. It returns true only
        /// when both outputs are set; on false, adContext is null, so the caller has nothing to
        /// dispose.
        /// </summary>
        private static bool findGroup(string grp, out System.DirectoryServices.AccountManagement.PrincipalContext adContext, out System.DirectoryServices.AccountManagement.GroupPrincipal groupOut)
        {
            System.DirectoryServices.ActiveDirectory.Domain RootDomain;

            string groupName = getADItemName(grp, out RootDomain);
            groupOut = null;
            adContext = null;
            System.DirectoryServices.DirectoryEntry _directoryEntry = RootDomain.GetDirectoryEntry();

            using (System.DirectoryServices.DirectorySearcher _directorySearcher = new System.DirectoryServices.DirectorySearcher())
            {
                _directorySearcher.SearchRoot = _directoryEntry;

                string fltr = $"(&(objectCategory=group)(sAMAccountName={EscapeLdapFilterValue(groupName)}))";
                _directorySearcher.Filter = fltr;

                System.DirectoryServices.SearchResult result = _directorySearcher.FindOne();

                if (result == null)
                {
                    return false;
                }

                // The context is created only after the LDAP search matches, and on success its
                // ownership passes to the caller.
                adContext = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain, RootDomain.Name);

                groupOut = System.DirectoryServices.AccountManagement.GroupPrincipal.FindByIdentity(adContext,
                    System.DirectoryServices.AccountManagement.IdentityType.Guid,
                    result.GetDirectoryEntry().Guid.ToString());

                if (groupOut == null)
                {
                    adContext.Dispose();
                    adContext = null;
                    return false;
                }
                return true;
            }

        }

        /// <summary>
        /// Использует GC, объектов быть в памяти во время работы функции, далее очищается, потолку не расти
        /// https://stackoverflow.com/questions/59053548/should-directoryentry-be-disposed-if-bound-by-directorysearcher
        /// </summary>
        /// <param name="strFullUserName"></param>
        /// <returns></returns>
        public static Dictionary<Guid, string> getActiveDirectoryGroupsForUser(string strFullUserName)
        {

            // The name and domain are resolved the same way as in getADItemName, but a failed
            // domain lookup here propagates without the added message.
            System.DirectoryServices.ActiveDirectory.Domain RootDomain;

            string strUserName;
            int index = strFullUserName.LastIndexOf('\\');
            if (index < 0)
            {
                strUserName = strFullUserName;
                RootDomain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
                while (RootDomain.Parent != null)
                {
                    RootDomain = RootDomain.Parent;
                }
            }
            else
            {
                strUserName = strFullUserName.Substring(index + 1);
                RootDomain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, strFullUserName.Substring(0, index)));
            }

            System.DirectoryServices.DirectoryEntry de = RootDomain.GetDirectoryEntry();
            var sr = new System.DirectoryServices.DirectorySearcher()
            {
                SearchRoot = de,
                Filter = "(samaccountname=" + EscapeLdapFilterValue(strUserName) + ")"
            }.FindOne();

            if (sr != null)
            {
                System.DirectoryServices.DirectoryEntry user = sr.GetDirectoryEntry();

                // tokenGroups is a constructed attribute, so it must be requested explicitly
                // through RefreshCache before it can be read; it holds the binary SIDs of the
                // user's groups, nested groups included.
                user.RefreshCache(new[] { "tokenGroups" });

                System.DirectoryServices.PropertyValueCollection values = user.Properties["tokenGroups"];

                using (System.DirectoryServices.AccountManagement.PrincipalContext pc = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain))
                {
                    Dictionary<Guid, string> rv = new Dictionary<Guid, string>();
                    foreach (object obj_sec in values)
                    {
                        // Each value is a byte-array SID looked up as a GroupPrincipal in a domain
                        // context. SIDs that don't resolve to a group, and groups without a Guid,
                        // are skipped, and the result maps group GUID to group name.
                        System.Security.Principal.SecurityIdentifier sid = new System.Security.Principal.SecurityIdentifier((byte[])obj_sec, 0);
                        var foundread = System.DirectoryServices.AccountManagement.GroupPrincipal.FindByIdentity(pc, System.DirectoryServices.AccountManagement.IdentityType.Sid, sid.ToString());
                        if (foundread != null)
                        {
                            var gid = foundread.Guid;
                            if (gid != null)
                            {
                                rv.Add((Guid)gid, foundread.Name);
                            }
                        }
                        
                    }

                    return rv;
                }
            }
            else
            {
                throw new Exception($"Пользователь {strFullUserName} не найден.");
            }
        }
        #endregion
       
        /// <summary>
        /// A property that is not stored reads as an empty string.
        /// </summary>
        public string GetUserProperty(string strProp)
        {
            return GetUserPropertyDefault(strProp, "");
        }
        /// <summary>
        /// Decrypt receives CryptoNoise joined with the property name, so each property is
        /// decrypted with its own key text. An empty stored value skips decryption entirely.
        /// </summary>
        public string GetUserPropertyEncrypted(string strProp)
        {
            string sValue = GetUserProperty(strProp);
            if (sValue.Length > 0)
            {
                return Decrypt(sValue, CryptoNoise + strProp);
            }
            return ""; // если было пусто, на выдаем пустую строку без проверки
        }
        /// <summary>
        /// The lookup goes through the cached dictionary built by GetUserProperties, with
        /// ToDictionary's default comparer, so names must match exactly and case counts.
        /// </summary>
        public string GetUserPropertyDefault(string strProp, string strDefault)
        {
            Dictionary<string, string> userProps = GetUserProperties();
            string strValue = null;
            if (userProps.TryGetValue(strProp, out strValue))
            {
                return strValue;
            }
            return strDefault;
        }
        /// <summary>
        /// The cache is created empty on the first call, and bReload clears it. It is queried from
        /// the database whenever it is empty, so a user with no stored properties re-queries on
        /// every call. If the query fails, for example because ToDictionary meets a duplicate
        /// PropertyName, the error is reported and the existing empty cache is returned.
        /// </summary>
        public Dictionary<string, string> GetUserProperties(bool bReload = false)
        {
            if (m_userProperties == null)
            {
                m_userProperties = new Dictionary<string, string>();
            }
            if (bReload)
            {
                m_userProperties.Clear();
            }
            if (m_userProperties.Count < 1)
            {
                try
                {
                    m_userProperties = CurrentDbContext.QuerySet(
                        db => 
                        db.UserProperties.Where(idSysUser: mUserId), 
                        row =>
                            new Tuple<string, string>(row.PropertyName, row.Value),
                            rows => rows.ToDictionary(row => row.Item1, row => row.Item2)
                            );
                }
                catch (Exception ex)
                {
                    ReportError(ex);
                }
            }
            
            return m_userProperties;
        }
        #endregion User-private tables in SysUserPropertyValues
    }
}
