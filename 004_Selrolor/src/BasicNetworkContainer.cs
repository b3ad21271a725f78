/*
 * Bundles an Encog BasicNetwork with a list of input flags and a version string, all set by the
 * constructor.
 */
using System.Collections.Generic;

public class BasicNetworkContainer
{
	public Encog.Neural.Networks.BasicNetwork BasicNetwork;
	public List<bool> InputsList;
	public string Version;

	public BasicNetworkContainer(Encog.Neural.Networks.BasicNetwork _network, List<bool> inputsList, string version)
	{
		BasicNetwork = _network;
		InputsList = inputsList;
		Version = version;
	} 
}
