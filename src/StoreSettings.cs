/*
 * Reads store settings from XML nodes: only children of nodes named "general" are read, and other
 * names at either level are skipped. The values are exposed as read-only properties, and missing
 * elements leave 0 or null.
 */
using System.Xml;
using UnityEngine;

public class StoreSettings
{
    private int _rewardedVideoReward;
    private string _notEnoughCoinOfferCoinPack;
    private int _minCoinToShowButtonNotification;

    public StoreSettings(XmlNodeList nodeList)
    {
		foreach (XmlNode node in nodeList)
		{
			switch (node.Name)
			{
				case "general":
					foreach (XmlNode subNode in node.ChildNodes)
					{
						switch (subNode.Name)
						{
							case "rewardedVideoReward":
								// TryParse leaves 0 when the text is not a number.
								int.TryParse(subNode.InnerText, out _rewardedVideoReward);
								break;

							case "notEnoughCoinOfferCoinPack":
								_notEnoughCoinOfferCoinPack = subNode.InnerText;
								break;

							case "minCoinToShowButtonNotification":
								// int.Parse throws on non-numeric text, so a bad value fails the
								// whole constructor.
								_minCoinToShowButtonNotification = int.Parse(subNode.InnerText);
								break;
						}
					}
				break;
			}
		}
    }

    public int rewardedVideoReward
    {
        get { return (_rewardedVideoReward); }
    }

    public string notEnoughCoinOfferCoinPack
    {
        get { return (_notEnoughCoinOfferCoinPack); }
    }

    public int minCoinToShowButtonNotification
    {
        get { return (_minCoinToShowButtonNotification); }
    }
}
