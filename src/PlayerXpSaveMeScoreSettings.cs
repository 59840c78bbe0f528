/*
 * Three readers turn XML node lists into read-only settings: the player level table with the
 * score-to-xp multiplier, the save-me offer, and score tiers. Each constructor walks its nodes
 * once, matches element names exactly, ignores names it does not know and leaves defaults for
 * anything absent. The getters hand back the stored values and arrays as they are.
 */
using System.Globalization;
using System.Xml;

public class PlayerXpSettings
{
    /// <summary>
    /// One row of the level table: its number, the xp value and the reward read from the XML.
    /// </summary>
    public struct PlayerXp
    {
        public int level;
        public int xp;
        public int reward;

        public PlayerXp(int level, int xp, int reward)
        {
            this.level = level;
            this.xp = xp;
            this.reward = reward;
        }
    }

    PlayerXp[] _playerXps;

    /// <summary>
    /// Stays 0.01 only when the settings node has no scoreMultiplierForXp child.
    /// </summary>
    float _scoreMultiplierForPlayerXp = 0.01f; //score will be multiplied with this value to find xp

    public PlayerXpSettings(XmlNodeList nodeList)
    {
        // A null list leaves playerXps null and the multiplier at its default.
        if(nodeList == null)
            return;

        foreach (XmlNode level1Node in nodeList)
        {
            string level1Name = level1Node.Name;
            if (level1Name == "settings")
            {
                for (int i = 0; i < level1Node.ChildNodes.Count; i++)
                {
                    XmlNode node = level1Node.ChildNodes[i];
                    string nodeName = node.Name;
                    if (nodeName == "scoreMultiplierForXp")
                    {
                        // The invariant culture makes the dot the decimal separator everywhere and
                        // AllowThousands accepts 1,000.5; if parsing fails, TryParse writes 0 over
                        // the default.
                        float.TryParse(node.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _scoreMultiplierForPlayerXp);
                    }
                }
            }
            else if (level1Name == "playerLevels")
            {
                int count = level1Node.ChildNodes.Count;
                // Sized by every child node, so a comment child also takes a slot; it has no
                // attributes or children and is stored as level 0 with xp 0 and reward 0.
                _playerXps = new PlayerXp[count];

                for (int i = 0; i < count; i++)
                {
                    int level = 0;
                    int xp = 0;
                    int reward = 0;

                    XmlNode levelNode = level1Node.ChildNodes[i];

                    XmlAttributeCollection attr = levelNode.Attributes;
                    if (attr != null)
                    {
                        // Each element child must carry a num attribute, since GetNamedItem
                        // returns null when it is missing.
                        level = int.Parse(attr.GetNamedItem("num").Value);
                    }

                    foreach (XmlNode node in levelNode.ChildNodes)
                    {
                        string nodeName = node.Name;
                        if (nodeName == "xp")
                        {
                            xp = int.Parse(node.InnerText);
                        }
                        else if (nodeName == "reward")
                        {
                            reward = int.Parse(node.InnerText);
                        }
                    }

                    // Entries keep document order; nothing sorts them by level number.
                    _playerXps[i] = new PlayerXp(level, xp, reward);
                }
            }
        }
    }

    public float scoreMultiplierForPlayerXp
    {
        get { return _scoreMultiplierForPlayerXp; }
    }

    public PlayerXp[] playerXps
    {
        get { return _playerXps; }
    }
}

public class SaveMeSettings
{
    public enum PurchaseType
    {
        RewardedVideo = 0,
        Coin  = 1
    }

    /// <summary>
    /// Defaults to true, so the offer stays on unless an enabled node says otherwise; every other
    /// field defaults to zero or false.
    /// </summary>
    bool _enabled = true;
    double _showAfterMeters;
    int _capInTheSameSession;
    PurchaseType _purchaseType;
    int _priceInCoins;
    bool _useCountDownToClose;
    float _closeCountDownInSeconds;
    bool _showSkipButton;
    float _showSkipButtonInSeconds;

    public SaveMeSettings(XmlNodeList nodeList)
    {
        // Later nodes with the same name overwrite values read from earlier ones.
        foreach (XmlNode node in nodeList)
        {
            string nodeName = node.Name;

            if (nodeName == "enabled")
            {
                // Only the exact text 1 turns a flag on; 0, true or an empty node all read as
                // false.
                _enabled = node.InnerText == "1";
            }
            else if (nodeName == "showAfterMeters")
            {
                // Parsed with the invariant culture, so 150.5 reads the same on every device;
                // malformed text throws instead of keeping a default.
                _showAfterMeters = double.Parse(node.InnerText, CultureInfo.InvariantCulture);
            }
            else if (nodeName == "capInTheSameSession")
            {
                _capInTheSameSession = int.Parse(node.InnerText);
            }
            else if (nodeName == "purchaseType")
            {
                // Exactly 0 selects rewarded video; any other text, including an empty node,
                // selects coins.
                _purchaseType = (node.InnerText == "0") ? PurchaseType.RewardedVideo : PurchaseType.Coin;
            }
            else if (nodeName == "priceInCoins")
            {
                _priceInCoins = int.Parse(node.InnerText);
            }
            else if (nodeName == "useCountDownToClose")
            {
                _useCountDownToClose = node.InnerText == "1";
            }
            else if (nodeName == "closeCountDownInSeconds")
            {
                _closeCountDownInSeconds = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
            }
            else if (nodeName == "showSkipButton")
            {
                _showSkipButton = node.InnerText == "1";
            }
            else if (nodeName == "showSkipButtonInSeconds")
            {
                _showSkipButtonInSeconds = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
            }
        }
    }

    public bool enabled
    {
        get { return _enabled; }
    }

    public double showAfterMeters
    {
        get { return _showAfterMeters; }
    }

    public int capInTheSameSession
    {
        get { return _capInTheSameSession; }
    }

    public PurchaseType purchaseType
    {
        get { return _purchaseType; }
    }

    public int priceInCoins
    {
        get { return _priceInCoins; }
    }

    public bool useCountDownToClose
    {
        get { return _useCountDownToClose; }
    }

    public float closeCountDownInSeconds
    {
        get { return _closeCountDownInSeconds; }
    }

    public bool showSkipButton
    {
        get { return _showSkipButton; }
    }

    public float showSkipButtonInSeconds
    {
        get { return _showSkipButtonInSeconds; }
    }
}

public class ScoreSettings
{
    /// <summary>
    /// A tier number and the lowest score it requires, both read from attributes.
    /// </summary>
    public struct ScoreTier
    {
        public int tier;
        public int minScore;

        public ScoreTier(int tier, int minScore)
        {
            this.tier = tier;
            this.minScore = minScore;
        }
    }

    ScoreTier[] _tiers;

    public ScoreSettings(XmlNodeList nodeList)
    {
        foreach (XmlNode level1Node in nodeList)
        {
            string level1Name = level1Node.Name;

            if (level1Name == "tiers")
            {
                XmlNodeList tierNodes = level1Node.ChildNodes;
                // Sized by all child nodes, so a skipped node leaves a default tier at its index
                // and positions match the document rather than a compacted list.
                _tiers = new ScoreTier[tierNodes.Count];

                for (int i = 0; i < tierNodes.Count; i++)
                {
                    XmlNode node = tierNodes[i];
                    // Comments and whitespace nodes have no attributes, so they are skipped before
                    // the attribute lookups.
                    if (node.NodeType != XmlNodeType.Element)
                        continue;

                    // Every element child needs both attributes, since GetNamedItem returns null
                    // for a missing one.
                    string tier = node.Attributes.GetNamedItem("number").Value;
                    string minScore = node.Attributes.GetNamedItem("minScore").Value;

                    // An empty attribute value leaves the default tier at this index.
                    if (!string.IsNullOrEmpty(tier) && !string.IsNullOrEmpty(minScore))
                    {
                        _tiers[i] = new ScoreTier(int.Parse(tier), int.Parse(minScore));
                    }
                }
            }
        }
    }

    public ScoreTier[] tiers
    {
        get { return _tiers; }
    }
}
