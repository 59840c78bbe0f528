/*
 * Builds the difficulty tables once from a parsed XML node list by walking its top-level elements
 * and reading the three sections it knows by name. Any other top-level element is ignored. A
 * section that is present replaces the matching array or distances wholesale, and an absent
 * section leaves the defaults set on the fields. Decimal values are parsed with the invariant
 * culture, and the read-only properties hand out what the constructor stored.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// How the formations get harder with distance: the meters at which each difficulty level starts,
/// and for each difficulty how many formations of each category come in a batch. Also the
/// distances that bound the newbie formations and the formation wave.
/// </summary>
public class DifficultySettings
{
    public struct DifficultyMeter
    {
        public int level;
        public float meters;

        public DifficultyMeter(int level, float meters)
        {
            this.level = level;
            this.meters = meters;
        }
    }

    /// <summary>
    /// A batch shows between minCount and maxCount formations of category cId.
    /// </summary>
    public struct FormationCounts
    {
        public int cId;
        public int minCount;
        public int maxCount;

        public FormationCounts(int cId, int minCount, int maxCount)
        {
            this.cId = cId;
            this.minCount = minCount;
            this.maxCount = maxCount;
        }
    }

    /// <summary>
    /// A new order has difficulty 0 and no counts.
    /// </summary>
    public class FormationOrder
    {
        public int difficulty;
        public FormationCounts[] formationCounts = new FormationCounts[0];
    }

    /// <summary>
    /// These start as empty arrays rather than null, so a file without the difficultyMeters or
    /// formationOrders section still gives callers arrays they can loop over with zero entries.
    /// </summary>
    DifficultyMeter[] _difficultyMeters = new DifficultyMeter[0];
    FormationOrder[] _formationOrders = new FormationOrder[0];

    /// <summary>
    /// These defaults stay in force for any distance the settings section leaves out, since only
    /// the elements that are found get overwritten.
    /// </summary>
    float _minMetersForNewbie = 50f;
    float _maxMetersForNewbie = 500f;
    float _minMetersForWave = 0f;
    float _maxMetersForWave = 150f;

    /// <summary>
    /// "settings" holds the four distances by name; "difficultyMeters" holds
    /// &lt;meter level="1" meters="100"/&gt; elements; "formationOrders" holds
    /// &lt;order difficulty="1"&gt; elements of &lt;formation cId="0" min="1" max="3"/&gt;.
    /// Elements without attributes (comments, text) are skipped; a missing attribute throws.
    /// </summary>
    public DifficultySettings(XmlNodeList nodeList)
    {
        // If a section name appears twice, the later difficultyMeters or formationOrders section
        // replaces the earlier array. A second settings section overwrites only the distances it
        // lists.
        foreach (XmlNode level1Node in nodeList)
        {
            string level1Name = level1Node.Name;

            if (level1Name == "settings")
            {
                foreach (XmlNode node in level1Node.ChildNodes)
                {
                    // Child names the switch does not list are skipped silently. A listed element
                    // whose text is not a number makes float.Parse throw, which ends the whole
                    // constructor.
                    switch (node.Name)
                    {
                        case "minMetersForNewbie":
                            // The invariant culture makes "2.5" read as 2.5 even on a device whose
                            // locale writes decimals with a comma.
                            _minMetersForNewbie = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
                            break;
                        case "maxMetersForNewbie":
                            _maxMetersForNewbie = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
                            break;
                        case "minMetersForWave":
                            _minMetersForWave = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
                            break;
                        case "maxMetersForWave":
                            _maxMetersForWave = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }
            else if (level1Name == "difficultyMeters")
            {
                var meters = new List<DifficultyMeter>();
                foreach (XmlNode node in level1Node.ChildNodes)
                {
                    XmlAttributeCollection attr = node.Attributes;
                    if (attr == null)
                        continue;

                    // Entries are kept in file order with no sorting, so any lookup by distance
                    // relies on the file listing them in order. For example, level="1"
                    // meters="100" becomes DifficultyMeter(1, 100f).
                    meters.Add(new DifficultyMeter(int.Parse(attr.GetNamedItem("level").Value),
                                                   float.Parse(attr.GetNamedItem("meters").Value, CultureInfo.InvariantCulture)));
                }
                _difficultyMeters = meters.ToArray();
            }
            else if (level1Name == "formationOrders")
            {
                var orders = new List<FormationOrder>();
                foreach (XmlNode orderNode in level1Node.ChildNodes)
                {
                    // This is the same skip as for meters: whitespace or comment children have no
                    // attribute collection and would otherwise throw on GetNamedItem.
                    if (orderNode.Attributes == null)
                        continue;

                    FormationOrder order = new FormationOrder();
                    order.difficulty = int.Parse(orderNode.Attributes.GetNamedItem("difficulty").Value);

                    var counts = new List<FormationCounts>();
                    foreach (XmlNode node in orderNode.ChildNodes)
                    {
                        XmlAttributeCollection attr = node.Attributes;
                        if (attr == null)
                            continue;

                        // Each formation element adds one count in file order. For example,
                        // cId="0" min="1" max="3" becomes FormationCounts(0, 1, 3).
                        counts.Add(new FormationCounts(int.Parse(attr.GetNamedItem("cId").Value),
                                                       int.Parse(attr.GetNamedItem("min").Value),
                                                       int.Parse(attr.GetNamedItem("max").Value)));
                    }
                    order.formationCounts = counts.ToArray();
                    orders.Add(order);
                }
                _formationOrders = orders.ToArray();
            }
        }
    }

    /// <summary>
    /// This returns the stored array itself, so writing to one of its elements changes the settings
    /// every other caller sees.
    /// </summary>
    public DifficultyMeter[] difficultyMeters
    {
        get { return _difficultyMeters; }
    }

    public FormationOrder[] formationOrders
    {
        get { return _formationOrders; }
    }

    public float minMetersForNewbie
    {
        get { return _minMetersForNewbie; }
    }

    public float maxMetersForNewbie
    {
        get { return _maxMetersForNewbie; }
    }

    public float minMetersForWave
    {
        get { return _minMetersForWave; }
    }

    public float maxMetersForWave
    {
        get { return _maxMetersForWave; }
    }
}
