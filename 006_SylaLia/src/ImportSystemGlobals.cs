using System;
using SyleVik;
using LightweightDataAccess;

namespace SylaLia
{
	/// <summary> Delegate procedure to make a parameter adjuster using the information supplied. </summary>
	/// <param name="command"> The command. </param>
	/// <param name="paramTableName"> Name of the parameter table. </param>
	/// <param name="paramTableId"> Identifier for the parameter table. </param>
	/// <returns> Parameter storage adjunct. </returns>
	public delegate ParameterStorageBuild DMakeParameterStorageBuild(DMakeDbCommandInfo command, string paramTableName, int paramTableId);
}
