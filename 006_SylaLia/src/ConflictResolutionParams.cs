using System;
using System.Linq;
using SyleVik;
using LightweightDataAccess;
using NBuild;
using NData;
using FLib;


namespace SylaLia
{
	/// <summary> A callback method for processing user interaction to resolve data conflicts. </summary>
	/// <param name="importBuild"> The import build. </param>
	/// <returns> An ImportConflictResolution. </returns>
	public delegate ImportConflictResolution DResolveConflicts(ImportBuild importBuild);

	/// <summary> Object conflict resolution options. </summary>
	public enum EObjectConflictResolution {
		/// <summary>
		/// Defers to the database default, one of Overwrite, AddReplace, Copy or Discard.
		/// </summary>
		Default,             // use database default: {Overwrite, AddReplace, Copy, Discard}
		Overwrite,           // overwrite target cell with incoming cell
		/// <summary>
		/// Incoming unique entries are added; entries that duplicate target entries overwrite them.
		/// </summary>
		AddReplace,          // keep unique entries from incoming, overwrite duplicate entries
		Copy,                // generate a unique name and copy the object to that name
		Discard,             // do not import the object
		Delete,              // delete the target object's subobjects
		Replace = Overwrite,
		Update = Overwrite
	}

	/// <summary> Parameter conflict resolution options. </summary>
	public enum EParameterConflictResolution {
		/// <summary>
		/// Defers to the database default, one of AddKeep, AddReplace, ReplaceAll or Discard.
		/// </summary>
		Default,             // use database default: {AddKeep, AddReplace, ReplaceAll, Discard}; 
		AddKeep,             // add missing parameter rows to target template and keep conflicting target
		AddReplace,          // add missing parameter rows to target template and take incoming
		ReplaceAll,          // erase all target parameters and replace with incoming parameters
		/// <summary>
		/// Skips the whole template, not just the conflicting parameters.
		/// </summary>
		Discard,             // skip import of this template
		ReplaceRequired = ReplaceAll,
		ImportizeParameters = AddReplace
	}

	/// <summary> Merge actions. </summary>
	public enum EMergeAction {
		/// <summary>
		/// Undefined has no counterpart in the parameter resolution options; the other values share
		/// their names.
		/// </summary>
		Undefined,
		AddKeep,
		AddReplace,
		ReplaceAll,
		Discard
	}
}
