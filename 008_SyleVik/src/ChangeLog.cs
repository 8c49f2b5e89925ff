/*
 * Switches database change logging off and on, and writes change-log records. One mechanism is a
 * session flag: EnableChangeLog sets CONTEXT_INFO on MS SQL or the cadlib.disable_triggers setting
 * on PostgreSQL. FromDisabledChangeLog uses EnableChangeLog to turn logging off around an action
 * and to restore it afterwards. The other mechanism is per-table trigger statements.
 * CreateTriggerEnabler builds these from XML table descriptions marked logging = 1 and stores them
 * in the instance, and EnableLoggingTriggers runs them. The static DisableChangeLog flag gates
 * only AddRecord and EnableLoggingTriggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using FLib;
using LightweightDataAccess;
using NExtensions;

namespace SyleVik
{
    public class ChangeLog
    {
        #region WithDisabledChangeLog methods

        public static readonly bool DisableChangeLog = false;

        /// <summary>
        /// The action is wrapped as a function returning a dummy 0 so that the generic overload can
        /// be reused.
        /// </summary>
        public static void WithDisabledChangeLog(DbContext dbContext, Action action)
        {
            FromDisabledChangeLog(dbContext, () => { action(); return 0; });
        }

        public static T FromDisabledChangeLog<T>(DbContext dbContext, Func<T> action)
        {
            bool enabled = true;
            // The stored procedure's output parameter reports whether logging is currently on for
            // this session.
            dbContext.SPOut(DataExtensions.DefaultTimeout).IsChangeLogEnabled().enabled.Out(ref enabled);
            // Logging is turned off and back on only when it was on. A call nested inside an
            // already disabled region therefore leaves logging disabled on exit instead of
            // re-enabling it.
            if (enabled)
            {
                EnableChangeLog(false, dbContext.ServerType, new DMakeDbCommandInfo(dbContext.Command));
                try
                {
                    return action();
                }
                finally
                {
                    // The finally block restores logging even when the action throws.
                    EnableChangeLog(true, dbContext.ServerType, new DMakeDbCommandInfo(dbContext.Command));
                }
            }
            else
            {
                return action();
            }
        }

        public static void EnableChangeLog(bool enable, EServerType dbmsType, DMakeDbCommandInfo makeCommand)
        {
            if (enable)
            {
                // For server types other than the two handled here, no case matches and no
                // statement is run.
                switch (dbmsType)
                {
                    case EServerType.MSSQL: "SET CONTEXT_INFO 0".NonQuery(makeCommand); break;
                    case EServerType.PGSQL: "set cadlib.disable_triggers = 0".NonQuery(makeCommand); break;
                }
            }
            else
            {
                switch (dbmsType)
                {
                    // MS SQL marks disabled logging with a fixed nonzero CONTEXT_INFO value, and
                    // enabled logging with 0.
                    case EServerType.MSSQL: "SET CONTEXT_INFO 0xC0DE".NonQuery(makeCommand); break;
                    case EServerType.PGSQL: "set cadlib.disable_triggers = 1".NonQuery(makeCommand); break;
                }
            }
        }

        public static ChangeLog CreateTriggerEnabler(EServerType serverType, XElement xExchange, IEnumerable<XElement> addTables)
        {
            // Tables come from /tables/table elements in xExchange plus any extra elements whose
            // logging attribute is 1. Each element's storage table name is formatted into the
            // template. The escaped {{0}} survives that first With as {0}, which leaves a slot for
            // ENABLE or DISABLE.
            string[] triggers = (from xt in xExchange.XPathSelectElements("/tables/table[@logging = 1]").Concat(addTables.Where(t => t.Int("logging") == 1))
                                 select makeTriggerEnablerFmt(serverType).With(XExchange.StorageTableName(xt))).ToArray();
            return new ChangeLog(triggers.Select(t => t.With("ENABLE")).ToArray(),
                triggers.Select(t => t.With("DISABLE")).ToArray());
        }

        private static string makeTriggerEnablerFmt(EServerType serverType)
        {
            switch (serverType)
            {
                case EServerType.MSSQL:
                    // On MS SQL, the statement runs only if the table exists in the dbo schema.
                    return @"
    IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = '{0}')) 
        {{0}} TRIGGER ALL ON {0}
";
                case EServerType.PGSQL:
                    return @"
    ALTER TABLE IF EXISTS {0} {{0}} TRIGGER ALL
    ";
                default:
                    // Server types other than MS SQL and PostgreSQL throw, so CreateTriggerEnabler
                    // throws for them as well.
                    throw new InvalidOperationException();
            }
        }

        public enum EChangeType
        {
            ImportStarted = 400,

            ImportFinished = 401,

            ImportCanceled = 402,

        }


        /// <summary>
        /// Instances are created only through CreateTriggerEnabler, which fills both arrays from
        /// the same table list in the same order.
        /// </summary>
        private ChangeLog(string[] enableTriggers, string[] disableTriggers)
        {
            mEnableTriggers = enableTriggers;
            mDisableTriggers = disableTriggers;
        }

        /// <summary>
        /// Создаёт запись в журнале изменений через хранимую процедуру spCreateChangeLogRecord.
        /// </summary>
        public static void AddRecord(dynamic disp, string strOperation, int nChangeType, string strOldValue = null, string strNewValue = null)
        {
            if (!DisableChangeLog)
            {
                // disp is dynamic, so the procedure is bound by name at run time with named
                // arguments. Null old or new values are sent as empty strings.
                disp.spCreateChangeLogRecord(Operation: strOperation, ChangeType: nChangeType, OldValue: strOldValue ?? string.Empty, NewValue: strNewValue ?? string.Empty);
            }
        }

        public void EnableLoggingTriggers(bool bEnable, DMakeDbCommandInfo makeCommand)
        {
            if (!DisableChangeLog)
            {
                // The statements run one at a time in array order, each through its own NonQuery
                // call.
                if (bEnable)
                    mEnableTriggers.Iter(t => t.NonQuery(makeCommand));
                else
                    mDisableTriggers.Iter(t => t.NonQuery(makeCommand));
            }
        }

        #endregion

        private string[] mEnableTriggers;
        private string[] mDisableTriggers;
    }
}
