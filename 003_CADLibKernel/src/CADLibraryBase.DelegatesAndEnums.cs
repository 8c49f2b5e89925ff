using System;
using System.Windows.Forms;
using NBuild;
using NExtensions;
using NLog;
using NData;
using System.Security.Principal;
using System.Security.AccessControl;
using CoSql.Runtime;

namespace CADLibKernel
{
    /// <summary>
    /// CAD Library object.
    /// </summary>
    public partial class CADLibraryBase : IObjectTreeQuery
    {

        /// <summary>
        /// Callback signature with no arguments, raised once a connection to the library is
        /// established.
        /// </summary>
        public delegate void DConnected(); // делегат для _OnConnected

        /// <summary>
        /// Callback for indexing the folders of one catalog; the sender is passed untyped as
        /// object, so handlers must cast it themselves.
        /// </summary>
        public delegate void DIndexFolders(dynamic sp, int idCatalog);
        /// <summary>
        /// Numeric values are fixed explicitly, so they must stay stable if they are persisted or
        /// passed to another layer; add new levels with new numbers rather than renumbering.
        /// </summary>
        public enum ETransIsolationLevel
        {
            /// <summary>
            /// ReadUncommitted
            /// </summary>
            ReadUncommitted = 0,
            /// <summary>
            /// ReadCommitted
            /// </summary>
            ReadCommitted = 1,
            /// <summary>
            /// Snapshot
            /// </summary>
            Snapshot = 2
        }

        /// <summary>
        /// Delegate for object name change notification.
        /// </summary>
        public delegate void ObjectNameChangedEventHandler(CADLibraryBase library, CLibObjectInfo obj);

        /// <summary>
        /// Delegate for OnRefresh event.
        /// </summary>
        public delegate void OnRefreshMethod(CADLibraryBase.UpdatedSet updatedSet);

        /// <summary>
        /// Types of objects.
        /// </summary>
        public enum UpdatedSet
        {
            /// <summary>
            /// All objects (default).
            /// </summary>
            usAll = 0,
            /// <summary>
            /// Categories parameters
            /// </summary>
            usCategories = 1,


        } //end of UpdatedSet

        /// <summary>
        /// Class to returns UpgradeDbRevision() method results.
        /// </summary>
        protected enum EUpgradeDbRevisionResult
        {
            /// <summary>
            /// Upgrading completed successfully.
            /// </summary>
            Success = 0,
            /// <summary>
            /// No priveleges for upgrading.
            /// </summary>
            Forbidden = 1,
            /// <summary>
            /// Error upgrading.
            /// </summary>
            Error = 2
        } //end of EUpgradeDbRevisionResult
    } //class CADLibraryBase

    /// <summary>
    /// Параметр библиотеки.
    /// </summary>
    public class CSParameter
    {
        /// <summary>
        /// Plain public fields with no initializers, so every member is null after the default
        /// constructor until it is assigned.
        /// </summary>
        public string Name;

        public string Value;

        public string Caption;

        public string Comment;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CSParameter()
        {
        }

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="strValue"></param>
        /// <param name="strCaption"></param>
        public CSParameter(string strName, string strValue, string strCaption)
        {
            // Comment is not set here and stays null; use the copy constructor or assign it
            // afterwards if a comment is needed.
            Name = strName;
            Value = strValue;
            Caption = strCaption;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public CSParameter(CSParameter src)
        {
            // Field-by-field copy of four strings; because strings are immutable, the copy shares
            // no mutable state with src. A null src throws NullReferenceException here.
            Name = src.Name;
            Value = src.Value;
            Caption = src.Caption;
            Comment = src.Comment;
        }

        /// <summary>
        /// Shows only name and value, for example "Width = 120"; a null Value gives "Width = ".
        /// </summary>
        public override string ToString()
        {
            return Name + " = " + Value;
        }
    } //class CSParameter
} //namespace CADLibKernel
