using System;
using System.Collections.Generic;
using System.Xml;

namespace Calderix.Communication
{
	/// <summary>
	/// What a host program calls on a communication provider that it has loaded.
	/// </summary>
	public interface IComProvider
	{
		bool Init();
		void Run();
		void QueryNodes();
		void EnableDiscoverNodes();
		void DisableDiscoverNodes();
		void UsbDeviceArrived();
		void UsbDeviceRemoved();
		List<ComNodeInfo> CreateNodesForm();
		void AddNode(ComNodeInfo comNodeInfo);
		ComNodeInfo LoadNode(XmlTextReader xml);
		List<ComNode> GetNodes();
		void RemoveNode(ComNodeInfo comNodeInfo);
		void Shutdown();

		event NodeChangedEventHandler NewNode;
		event NodeChangedEventHandler ClearNode;
		event EventHandler StatusChanged;
	}
}
