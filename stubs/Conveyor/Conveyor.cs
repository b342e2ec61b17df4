// Stand-in content: the behaviour DLL of the conveyor machines, served by the AASX repository.
// ProductionController adds BaseClass to the machine and Sensor to its child "Sensor".
using ExpiCore;
using System.Collections.Generic;
using UnityEngine;

namespace Conveyor
{
    public class BaseClass : MonoBehaviour, IReadItem, IWriteItem
    {
        public List<IOpcUaNode> Nodes { get; set; } = new List<IOpcUaNode>();
        public bool IsOnlyVirtual { get; set; }
        public string ObjectName { get; set; }
    }

    /// <summary>
    /// On a virtual-only machine, a virtual product entering or leaving the sensor's box sets the
    /// machine's Sensor property to true or false.
    /// </summary>
    public class Sensor : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other) => Report(other, true);

        private void OnTriggerExit(Collider other) => Report(other, false);

        private void Report(Collider other, bool value)
        {
            var machine = transform.parent.GetComponent<BaseClass>();
            if (machine != null && machine.IsOnlyVirtual && other.CompareTag("VirtualProduct"))
                EventManager.Instance.TriggerEvent("onWriteItemValueChanged", new PassedData(machine.ObjectName, value));
        }
    }

    internal class PassedData : IWriteItemPassedData
    {
        public PassedData(string objectName, bool value)
        {
            ObjectName = objectName;
            Value = value;
        }

        public string ObjectName { get; }
        public string Property => "Sensor";
        public object Value { get; }
    }
}
