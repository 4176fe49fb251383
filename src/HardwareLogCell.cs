/*
 * Formats one log entry for display: it picks a text color and an icon by the message type, trims
 * the text for some types, and indents it by six spaces.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HardwareLogCell : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI text;

    [SerializeField] Color logColor = Color.white, errColor = Color.white, inColor = Color.white, outColor = Color.white, warnColor = Color.white;

    [SerializeField] GameObject errImage, logImage, inImage, outImage, warnImage;
    public void Configure(LogMessage message)
    {
        string displayText = message.message;
        if(message.messageType == LogMessage.MessageType.Log)
        {
            text.color = logColor;
            logImage.SetActive(true);
        }
        else if (message.messageType == LogMessage.MessageType.Error)
        {
            text.color = errColor;
            errImage.SetActive(true);
            // Cuts the text at the first "trace" and drops the rest; for example "ERR: bad port,
            // trace at X" is shown as "ERR: bad port, ".
            if (displayText.Contains("trace"))
            {
                int startIndex = displayText.IndexOf("trace");
                displayText = displayText.Remove(startIndex);

            }
        }
        else if (message.messageType == LogMessage.MessageType.Incoming)
        {
            text.color = inColor;
            // Incoming text loses its first two characters and outgoing text its first four.
            displayText = displayText.Remove(0, 2);
            inImage.SetActive(true);
        }
        else if (message.messageType == LogMessage.MessageType.Outgoing)
        {
            text.color = outColor;
            displayText = displayText.Remove(0, 4);
            outImage.SetActive(true);
        }
        else if (message.messageType == LogMessage.MessageType.Warning)
        {
            text.color = warnColor;
            warnImage.SetActive(true);
        }
        text.text = "      " + displayText;
    }
}
