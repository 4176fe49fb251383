using System.Collections.Generic;
using BottangoCore.Path;
using TMPro;
using UnityEngine;

/// <summary>
/// The hardware menu's list of the serial ports a driver can use, as found when the menu opens.
/// </summary>
public class HardwareMenuPortsList : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI portTemplate;

    List<TextMeshProUGUI> lines = new List<TextMeshProUGUI>();

    public void Configure()
    {
        foreach (TextMeshProUGUI line in lines)
        {
            Destroy(line.gameObject);
        }
        lines.Clear();

        foreach (string port in SerialPortsUtility.GetAllPossiblePorts())
        {
            TextMeshProUGUI line = Instantiate(portTemplate, portTemplate.transform.parent);
            line.text = port;
            line.gameObject.SetActive(true);
            lines.Add(line);
        }
    }
}
