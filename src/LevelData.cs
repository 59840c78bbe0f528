/*
 * Models a level for loading, editing and saving. Most classes here read their fields from an
 * XmlNodeList by switching on short tag names, write them back with GetXMLString through string
 * concatenation, and make deep copies with Clone. LevelData holds level-wide values, its shapes,
 * and hazards that sit on no shape. Each LevelShapeData holds a boundary polygon plus stars,
 * obstacles, pods, flamethrowers and wind blades. Objects on a shape are written relative to the
 * shape's position, while level-wide objects use Vector2.zero as origin. Freshly parsed shape
 * children therefore hold relative coordinates until UpdatePositionsByPosition adds an offset.
 */
using System;
using System.Collections.Generic;

using System.Globalization;
using System.Security;
using System.Xml;
using UnityEngine;

using iSlash;
using Ixtefen;

using Stopwatch = System.Diagnostics.Stopwatch;

using Object = UnityEngine.Object;
using Random=UnityEngine.Random;

using Component=UnityEngine.Component;
using System.Linq;

/// <summary>
/// Root of one level: identity and selection values, its shapes, and hazard lists that belong to
/// the level itself rather than to a shape.
/// </summary>
[System.Serializable]
public class LevelData{
	public string name;
	public int id;
	public int catId;
	/// <summary>
	/// Kept at 10 when the XML has no "rw" tag; serialization always writes it, so a saved level
	/// reloads the same value.
	/// </summary>
	public int randomWeight = 10;
	public bool isForNewbie;
	/// <summary>
	/// Default used only when the XML has no "h" tag; GetXMLString always writes it.
	/// </summary>
	public float height = 11.36f;
	/// <summary>
	/// Empty list with capacity 1 from the id constructor; stays null after XML parsing when no
	/// "shps" tag is present.
	/// </summary>
	public List<LevelShapeData> shapes;
	/// <summary>
	/// This and the following hazard lists stay null unless their container tag is parsed. Clone
	/// keeps null as null and an empty list as empty, but GetXMLString omits both, so an empty list
	/// reloads as null.
	/// </summary>
	public List<LevelElectricPodData> electricPods;
	public List<LevelFlamethrowerData> flamethrowers;
	public List<LevelDeathRingData> deathRings;
	public List<LevelDeathStickData> deathSticks;
	public List<LevelDragonData> dragons;
	/// <summary>
	/// Written to XML only when serializing for the level editor, so a level saved otherwise
	/// reloads with false.
	/// </summary>
	public bool isDisabled;
	
	/// <summary>
	/// Builds a blank level with only the id set and an empty shape list; all hazard lists are
	/// null.
	/// </summary>
	public LevelData(int anId){
		id = anId;
		shapes = new List<LevelShapeData>(1);
	}

	/// <summary>
	/// Tags may appear in any order. An unknown tag is ignored. "nb" and "dsb" are flags: their
	/// presence alone sets true. float.Parse takes a decimal point whatever the culture; int/float.Parse
	/// throw on malformed text.
	/// </summary>
	public LevelData(XmlNodeList xmlNodes){
		// Children are read in document order, so a repeated container tag such as a second "shps"
		// replaces the list built from the first.
		foreach(XmlNode xmlNode in xmlNodes){
			switch (xmlNode.Name){
				case "n":
					name = xmlNode.InnerText;
					break;
				case "id":
					id = int.Parse(xmlNode.InnerText);
					break;
				case "dif":
					catId = int.Parse(xmlNode.InnerText);
					break;
				case "rw":
					randomWeight = int.Parse(xmlNode.InnerText);
					break;
				case "nb":
					isForNewbie = true;
					break;
				case "h":
					height = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "shps":
					shapes = new List<LevelShapeData>();
					foreach(XmlNode childNode in xmlNode.ChildNodes)
						shapes.Add(new LevelShapeData(childNode.ChildNodes));
					break;
				case "epods":
					electricPods = new List<LevelElectricPodData>();
					// Names are not read from XML; they come from document order with a one-based
					// counter, so the third pod becomes "Pod 3". The same scheme names the other
					// hazard lists below.
					int index = 0;
					foreach(XmlNode childNode in xmlNode.ChildNodes){
						LevelElectricPodData electricPodData = new LevelElectricPodData(childNode.ChildNodes);
						electricPodData.name = "Pod " + (++index);
						electricPods.Add(electricPodData);
					}
					break;
				case "fts":
					flamethrowers = new List<LevelFlamethrowerData>();
					int index2 = 0;
					foreach(XmlNode childNode in xmlNode.ChildNodes){
						LevelFlamethrowerData flamethrowerData = new LevelFlamethrowerData(childNode.ChildNodes);
						flamethrowerData.name = "Flamethrower " + (++index2);
						flamethrowers.Add(flamethrowerData);
					}
					break;
				case "drs":
					deathRings = new List<LevelDeathRingData>();
					int index3 = 0;
					foreach(XmlNode childNode in xmlNode.ChildNodes){
						LevelDeathRingData deathRingData = new LevelDeathRingData(childNode.ChildNodes);
						deathRingData.name = "Death Ring " + (++index3);
						deathRings.Add(deathRingData);
					}
					break;
				case "dss":
					deathSticks = new List<LevelDeathStickData>();
					int index4 = 0;
					foreach(XmlNode childNode in xmlNode.ChildNodes){
						LevelDeathStickData deathStickData = new LevelDeathStickData(childNode.ChildNodes);
						deathStickData.name = "Death Stick " + (++index4);
						deathSticks.Add(deathStickData);
					}
					break;
				case "drgs":
					dragons = new List<LevelDragonData>();
					int index5 = 0;
					foreach(XmlNode childNode in xmlNode.ChildNodes){
						LevelDragonData dragonData = new LevelDragonData(childNode.ChildNodes);
						dragonData.name = "Dragon " + (++index5);
						dragons.Add(dragonData);
					}
					break;
				case "dsb":
					isDisabled = true;
					break;

			}
		}
	}

	/// <summary>
	/// Deep copy under a new id: every shape and hazard is cloned through its own Clone, so editing
	/// the copy leaves this level untouched.
	/// </summary>
	public LevelData Clone(int newId){
		LevelData levelData = new LevelData(newId);
		
		// A null or empty name stays null; "Forest" becomes "Forest Clone".
		levelData.name			= string.IsNullOrEmpty(name) ? null : name + " Clone";
		levelData.catId			= catId;
		levelData.randomWeight  = randomWeight;
		levelData.isForNewbie	= isForNewbie;
		levelData.height		= height;
		
		// With no shapes the copy keeps the empty list made by the id constructor instead of null.
		if (shapes!=null && shapes.Count > 0){
			levelData.shapes = new List<LevelShapeData>(shapes.Count);
			foreach(LevelShapeData shapeData in shapes){
				levelData.shapes.Add(shapeData.Clone());
			}
		}
		
		// A null list stays null in the copy and an empty list becomes a new empty list, so both
		// states survive.
		if (electricPods!=null){
			levelData.electricPods = new List<LevelElectricPodData>();
			foreach(LevelElectricPodData electricPodData in electricPods){
				levelData.electricPods.Add(electricPodData.Clone());
			}
		}
		
		if (flamethrowers!=null){
			levelData.flamethrowers = new List<LevelFlamethrowerData>();
			foreach(LevelFlamethrowerData flamethrowerData in flamethrowers){
				levelData.flamethrowers.Add(flamethrowerData.Clone());
			}
		}
		
		if (deathRings!=null){
			levelData.deathRings = new List<LevelDeathRingData>();
			foreach(LevelDeathRingData deathRingData in deathRings){
				levelData.deathRings.Add(deathRingData.Clone());
			}
		}
		
		if (deathSticks!=null){
			levelData.deathSticks = new List<LevelDeathStickData>();
			foreach(LevelDeathStickData deathStickData in deathSticks){
				levelData.deathSticks.Add(deathStickData.Clone());
			}
		}
		
		if (dragons!=null){
			levelData.dragons = new List<LevelDragonData>();
			foreach(LevelDragonData dragonData in dragons){
				levelData.dragons.Add(dragonData.Clone());
			}
		}
		
		return levelData;
	}
	
	#region Serialize
	/// <summary>
	/// Serializes the level as one &lt;lvl&gt; element. forLevelEditor adds the editor-only name
	/// and disabled flag and is passed to every child. Level-wide hazards get Vector2.zero as
	/// origin, so their coordinates are written unchanged.
	/// </summary>
	public string GetXMLString(bool forLevelEditor){
		string xmlString = "<lvl>";
		{
			if (forLevelEditor){
				// SecurityElement.Escape replaces XML-special characters in the free-text name so
				// it cannot break the markup; the numeric fields need no escaping.
				if (!string.IsNullOrEmpty(name))
					xmlString += "<n>" + SecurityElement.Escape(name) + "</n>";
				if (isDisabled){
					xmlString += "<dsb />";
				}
			}
			// These four values are always written, even when they equal their defaults.
			xmlString += "<id>" + id + "</id>";
			xmlString += "<dif>" + catId + "</dif>";
			xmlString += "<rw>" + randomWeight + "</rw>";
			// Invariant culture keeps a decimal point in the text, which matches the invariant
			// float.Parse in the constructor.
			xmlString += "<h>" 	+ height.ToString(CultureInfo.InvariantCulture) + "</h>";
			// Written only when true, as an empty flag element; the parser sets true on presence
			// alone.
			if (isForNewbie)
				xmlString += "<nb />";
		
			// Null and empty lists are both left out, with no empty container tag.
			if (shapes != null && shapes.Count > 0){
				xmlString += "<shps>";
				foreach(LevelShapeData shapeData in shapes)
					xmlString += shapeData.GetXMLString(forLevelEditor);
				xmlString += "</shps>";
			}
		
			if (electricPods != null && electricPods.Count > 0){
				xmlString += "<epods>";
				for (int i = 0; i < electricPods.Count; i++) {
					xmlString += electricPods[i].GetXMLString(Vector2.zero, forLevelEditor);
				}
				xmlString += "</epods>";
			}
		
			if (flamethrowers != null && flamethrowers.Count > 0){
				xmlString += "<fts>";
				for (int i = 0; i < flamethrowers.Count; i++) {
					xmlString += flamethrowers[i].GetXMLString(Vector2.zero, forLevelEditor);
				}
				xmlString += "</fts>";
			}
		
			if (deathRings != null && deathRings.Count > 0){
				xmlString += "<drs>";
				for (int i = 0; i < deathRings.Count; i++) {
					xmlString += deathRings[i].GetXMLString(Vector2.zero, forLevelEditor);
				}
				xmlString += "</drs>";
			}
		
			if (deathSticks != null && deathSticks.Count > 0){
				xmlString += "<dss>";
				for (int i = 0; i < deathSticks.Count; i++) {
					xmlString += deathSticks[i].GetXMLString(Vector2.zero, forLevelEditor);
				}
				xmlString += "</dss>";
			}
		
			if (dragons != null && dragons.Count > 0){
				xmlString += "<drgs>";
				for (int i = 0; i < dragons.Count; i++) {
					xmlString += dragons[i].GetXMLString(Vector2.zero, forLevelEditor);
				}
				xmlString += "</drgs>";
			}
			
		}
		xmlString += "</lvl>";
		
		return xmlString;
	}
	#endregion
}

/// <summary>
/// One moving shape: position, speed, rotation, discard thresholds, per-material obstacle speeds, a
/// boundary polygon, and child objects stored relative to the shape position.
/// </summary>
[System.Serializable]
public class LevelShapeData{
	public Vector2 position = Vector2.zero;
	public Vector2 speed = Vector2.zero;
	public float rotationSpeed;
	public float minPercentageToDiscardShape;
	public float minAreaToDiscardShape;
	/// <summary>
	/// These six obstacle values default to -1 and are written only when greater than 0. A value of
	/// 0 or -1 is omitted, so it reloads as -1.
	/// </summary>
	public float ironObstacleSpeed = -1;
	public float ironObstacleRotationSpeed = -1;
	public float flatIronObstacleSpeed = -1;
	public float flatIronObstacleRotationSpeed = -1;
	public float woodObstacleSpeed = -1;
	public float woodObstacleRotationSpeed = -1;
	public LevelBoundaryShapeData boundaryShape;
	public List<LevelStarData> stars;
	public List<LevelObstacleData> obstacles;
	public List<LevelWindBladeData> windBlades;
	public List<LevelElectricPodData> electricPods;
	public List<LevelFlamethrowerData> flamethrowers;
	
	/// <summary>
	/// Gives an empty boundary and null child lists. Clone and GetXMLString both call into
	/// boundaryShape, so it must be non-null before either runs.
	/// </summary>
	public LevelShapeData(){
		boundaryShape = new LevelBoundaryShapeData();
	}
	
	/// <summary>
	/// Parses the tags produced by GetXMLString. Child object positions arrive relative to this
	/// shape, as they were written.
	/// </summary>
	public LevelShapeData(XmlNodeList xmlNodes){
		foreach(XmlNode xmlNode in xmlNodes){
			switch (xmlNode.Name){
				case "pos":
					position = Utils.ParseVector2(xmlNode.InnerText);
					break;
				case "spd":
					speed = Utils.ParseVector2(xmlNode.InnerText);
					break;
				case "rs":
					rotationSpeed = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "mptds":
					minPercentageToDiscardShape = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "matds":
					minAreaToDiscardShape = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "os_i":
					ironObstacleSpeed = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "ors_i":
					ironObstacleRotationSpeed = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "os_f":
					flatIronObstacleSpeed = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "ors_f":
					flatIronObstacleRotationSpeed = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "os_w":
					woodObstacleSpeed = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "ors_w":
					woodObstacleRotationSpeed = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "shp":
					boundaryShape = new LevelBoundaryShapeData(xmlNode.ChildNodes);
					break;
				case "strs":
					stars = new List<LevelStarData>();
					int index = 0;
					foreach(XmlNode childNode in xmlNode.ChildNodes){
						LevelStarData star = new LevelStarData(childNode.ChildNodes);
						star.name = "Star " + (++index);
						stars.Add(star);
					}
					break;
				case "obs":
					obstacles = new List<LevelObstacleData>();
					int index2 = 0;
					foreach(XmlNode childNode in xmlNode.ChildNodes){
						LevelObstacleData obstacle = new LevelObstacleData(childNode.ChildNodes);
						obstacle.name = "Obstacle " + (++index2);
						obstacles.Add(obstacle);
					}
					break;
				case "epods":
					electricPods = new List<LevelElectricPodData>();
					int index3 = 0;
					foreach(XmlNode childNode in xmlNode.ChildNodes){
						LevelElectricPodData electricPod = new LevelElectricPodData(childNode.ChildNodes);
						electricPod.name = "Pod " + (++index3);
						electricPods.Add(electricPod);
					}
					break;
				case "fts":
					flamethrowers = new List<LevelFlamethrowerData>();
					int index4 = 0;
					foreach(XmlNode childNode in xmlNode.ChildNodes){
						LevelFlamethrowerData flamethrower = new LevelFlamethrowerData(childNode.ChildNodes);
						flamethrower.name = "Flamethrower " + (++index4);
						flamethrowers.Add(flamethrower);
					}
					break;
				case "wnds":
					windBlades = new List<LevelWindBladeData>();
					int index5 = 0;
					foreach(XmlNode childNode in xmlNode.ChildNodes){
						LevelWindBladeData windBlade = new LevelWindBladeData(childNode.ChildNodes);
						windBlade.name = "Wind Blade " + (++index5);
						windBlades.Add(windBlade);
					}
					break;
			}
		}
	}
	
	/// <summary>
	/// Adds the offset to every boundary point and to each child object's position and path; the
	/// shape's own position is not changed. For example, a star read as (1,0) on a shape at (2,3)
	/// becomes (3,3) when called with (2,3). Calling this twice adds the offset twice.
	/// </summary>
	public void UpdatePositionsByPosition(Vector2 position){
		if (boundaryShape != null)
			boundaryShape.UpdatePointsByPosition(position);
		
		if (stars!=null){
			foreach(LevelStarData star in stars)
				star.UpdatePointsByPosition(position);
		}
		
		if (obstacles!=null){
			foreach(LevelObstacleData obstacle in obstacles)
				obstacle.UpdatePointsByPosition(position);
		}
		
		if (electricPods!=null){
			foreach(LevelElectricPodData electricPod in electricPods)
				electricPod.UpdatePointsByPosition(position);
		}
		
		if (flamethrowers!=null){
			foreach(LevelFlamethrowerData flamethrower in flamethrowers)
				flamethrower.UpdatePointsByPosition(position);
		}
		
		if (windBlades!=null){
			foreach(LevelWindBladeData windBlade in windBlades)
				windBlade.UpdatePointsByPosition(position);
		}
	}
	
	#region Serialize
	/// <summary>
	/// Writes one &lt;shp&gt; element. The position is always written; the other scalars only when
	/// they differ from their defaults, as tested below. Each child is written relative to this
	/// shape's position, and the boundary comes last.
	/// </summary>
	public string GetXMLString(bool forLevelEditor){
		string xmlString = "<shp>";
		
		xmlString += "<pos>" + position.x.ToString(CultureInfo.InvariantCulture) + "," + position.y.ToString(CultureInfo.InvariantCulture) + "</pos>";
		// A zero speed is omitted and reloads as Vector2.zero, its default.
		if (speed.x != 0 || speed.y != 0)
			xmlString += "<spd>" + speed.x.ToString(CultureInfo.InvariantCulture) + "," + speed.y.ToString(CultureInfo.InvariantCulture) + "</spd>";
		
		// Tested against 0 rather than > 0, so a negative rotation speed is kept.
		if (rotationSpeed != 0)
			xmlString += "<rs>" + rotationSpeed.ToString(CultureInfo.InvariantCulture) + "</rs>";
		// Non-positive thresholds are omitted and reload as 0.
		if (minPercentageToDiscardShape > 0)
			xmlString += "<mptds>" + minPercentageToDiscardShape.ToString(CultureInfo.InvariantCulture) + "</mptds>";
		if (minAreaToDiscardShape > 0)
			xmlString += "<matds>" + minAreaToDiscardShape.ToString(CultureInfo.InvariantCulture) + "</matds>";
		if (ironObstacleSpeed > 0)
			xmlString += "<os_i>" + ironObstacleSpeed.ToString(CultureInfo.InvariantCulture) + "</os_i>";
		if (ironObstacleRotationSpeed > 0)
			xmlString += "<ors_i>" + ironObstacleRotationSpeed.ToString(CultureInfo.InvariantCulture) + "</ors_i>";
		if (flatIronObstacleSpeed > 0)
			xmlString += "<os_f>" + flatIronObstacleSpeed.ToString(CultureInfo.InvariantCulture) + "</os_f>";
		if (flatIronObstacleRotationSpeed > 0)
			xmlString += "<ors_f>" + flatIronObstacleRotationSpeed.ToString(CultureInfo.InvariantCulture) + "</ors_f>";
		if (woodObstacleSpeed > 0)
			xmlString += "<os_w>" + woodObstacleSpeed.ToString(CultureInfo.InvariantCulture) + "</os_w>";
		if (woodObstacleRotationSpeed > 0)
			xmlString += "<ors_w>" + woodObstacleRotationSpeed.ToString(CultureInfo.InvariantCulture) + "</ors_w>";
		
		if (stars != null && stars.Count > 0){
			xmlString += "<strs>";
			for (int i = 0; i < stars.Count; i++) {
				xmlString += stars[i].GetXMLString(position, forLevelEditor);
			}
			xmlString += "</strs>";
		}
		
		if (obstacles != null && obstacles.Count > 0){
			xmlString += "<obs>";
			for (int i = 0; i < obstacles.Count; i++) {
				xmlString += obstacles[i].GetXMLString(position, forLevelEditor);
			}
			xmlString += "</obs>";
		}
		
		if (electricPods != null && electricPods.Count > 0){
			xmlString += "<epods>";
			for (int i = 0; i < electricPods.Count; i++) {
				xmlString += electricPods[i].GetXMLString(position, forLevelEditor);
			}
			xmlString += "</epods>";
		}
		
		if (flamethrowers != null && flamethrowers.Count > 0){
			xmlString += "<fts>";
			for (int i = 0; i < flamethrowers.Count; i++) {
				xmlString += flamethrowers[i].GetXMLString(position, forLevelEditor);
			}
			xmlString += "</fts>";
		}
		
		if (windBlades != null && windBlades.Count > 0){
			xmlString += "<wnds>";
			for (int i = 0; i < windBlades.Count; i++) {
				xmlString += windBlades[i].GetXMLString(position, forLevelEditor);
			}
			xmlString += "</wnds>";
		}
		
		// The boundary is also written as a <shp> element, nested inside this one; the shape
		// parser reads it through its own "shp" case.
		xmlString += boundaryShape.GetXMLString(position, forLevelEditor);
		
		xmlString += "</shp>";
		
		return xmlString;
	}
	#endregion
	
	/// <summary>
	/// Deep copy: the boundary and every child object are cloned. Null child lists stay null.
	/// </summary>
	public LevelShapeData Clone(){
		LevelShapeData shapeData = new LevelShapeData();
		
		shapeData.position = position;
		shapeData.speed = speed;
		
		shapeData.rotationSpeed					= rotationSpeed;
		shapeData.minPercentageToDiscardShape	= minPercentageToDiscardShape;
		shapeData.minAreaToDiscardShape			= minAreaToDiscardShape;
		
		shapeData.ironObstacleSpeed				= ironObstacleSpeed;
		shapeData.ironObstacleRotationSpeed		= ironObstacleRotationSpeed;
		
		shapeData.flatIronObstacleSpeed			= flatIronObstacleSpeed;
		shapeData.flatIronObstacleRotationSpeed	= flatIronObstacleRotationSpeed;
		
		shapeData.woodObstacleSpeed				= woodObstacleSpeed;
		shapeData.woodObstacleRotationSpeed		= woodObstacleRotationSpeed;
		
		shapeData.boundaryShape = boundaryShape.Clone();
		
		if (stars!=null){
			shapeData.stars = new List<LevelStarData>();
			foreach(LevelStarData starData in stars){
				shapeData.stars.Add(starData.Clone());
			}
		}
		
		if (obstacles!=null){
			shapeData.obstacles = new List<LevelObstacleData>();
			foreach(LevelObstacleData obstacleData in obstacles){
				shapeData.obstacles.Add(obstacleData.Clone());
			}
		}
		
		if (electricPods!=null){
			shapeData.electricPods = new List<LevelElectricPodData>();
			foreach(LevelElectricPodData electricPodData in electricPods){
				shapeData.electricPods.Add(electricPodData.Clone());
			}
		}
		
		if (flamethrowers!=null){
			shapeData.flamethrowers = new List<LevelFlamethrowerData>();
			foreach(LevelFlamethrowerData flamethrowerData in flamethrowers){
				shapeData.flamethrowers.Add(flamethrowerData.Clone());
			}
		}
		
		if (windBlades!=null){
			shapeData.windBlades = new List<LevelWindBladeData>();
			foreach(LevelWindBladeData windBladeData in windBlades){
				shapeData.windBlades.Add(windBladeData.Clone());
			}
		}
		return shapeData;
	}
	
	/// <summary>
	/// Returns the stored list itself, which may be null; changes the caller makes to it affect
	/// this shape.
	/// </summary>
	public List<LevelStarData> GetStars(){
		return stars;
	}
}

/// <summary>
/// Closed polygon of typed points, plus settings matched by order to the points whose type is Iron.
/// </summary>
[System.Serializable]
public class LevelBoundaryShapeData{
	/// <summary>
	/// Both lists start empty, so parsing and Clone only add to them.
	/// </summary>
	public List<LevelShapePointData> points = new List<LevelShapePointData>();
	public List<LevelObjectActionSettings> ironEdgeSettings = new List<LevelObjectActionSettings>();
	
	public LevelBoundaryShapeData(){}

	/// <summary>
	/// Builds the polygon from "ps" and collects iron edge settings from each "ie" element.
	/// </summary>
	public LevelBoundaryShapeData(XmlNodeList xmlNodes){
		foreach(XmlNode xmlNode in xmlNodes){
			switch (xmlNode.Name){
				case "ps":
					string content = xmlNode.InnerText;
					if (!string.IsNullOrEmpty(content)){
						// The text is a flat comma list of x,y,type triples, so "0,0,0,4,0,1"
						// gives two points. Every triple must be complete: a trailing partial
						// triple makes the index lookups throw.
						string[] pointsDataString = content.Split(new char[]{','});
						for (int i = 0; i < pointsDataString.Length; i+=3) {
							Vector2 point = new Vector2(float.Parse(pointsDataString[i], CultureInfo.InvariantCulture),float.Parse(pointsDataString[i+1], CultureInfo.InvariantCulture));
							// A stored type of 0 maps to enum value 0 and any other integer maps
							// to 1, so only two point types can be loaded.
							ShapePointType type	= (ShapePointType)(int.Parse(pointsDataString[i+2]) == 0 ? 0 : 1);
							points.Add(new LevelShapePointData(point, type));
						}	
					}
					break;
				case "ie":
					// Each child becomes one settings entry. Several "ie" elements append in
					// document order.
					foreach(XmlNode childNode in xmlNode.ChildNodes){
						ironEdgeSettings.Add(new LevelObjectActionSettings(childNode.ChildNodes));
					}
					break;
			}
		}
	}
	
	/// <summary>
	/// Recomputed by scanning all points on every read. For example, five points with two of type
	/// Iron give 2.
	/// </summary>
	public int ironEdgeCount{
		get {
			int count = 0;
			foreach(LevelShapePointData pointData in points){
				if (pointData.type == ShapePointType.Iron){
					count++;
				}
			}
			return count;
		}
	}
	
	/// <summary>
	/// Shifts every point by the offset in place.
	/// </summary>
	public void UpdatePointsByPosition(Vector2 position){
		foreach(LevelShapePointData point in points){
			point.point+=position;
		}
	}
	
	/// <summary>
	/// Writes points relative to origin as one comma-joined list of triples. Then it writes one
	/// &lt;ie&gt; per iron point, taking settings in list order, so settings beyond ironEdgeCount
	/// are not saved.
	/// </summary>
	public string GetXMLString(Vector2 origin, bool forLevelEditor){
		string xmlString = "<shp>";
		
		if (points.Count > 0){
			xmlString += "<ps>";
			for (int i = 0; i < points.Count; i++) {
				if (i > 0)
					xmlString += ",";
				xmlString += points[i].GetXMLString(origin);
			}
			xmlString += "</ps>";
		}
		if (ironEdgeSettings!=null && ironEdgeSettings.Count>0){
			int size = ironEdgeCount;
			for (int i = 0; i < size; i++) {
				xmlString += "<ie>" + ironEdgeSettings[i].GetXMLString(forLevelEditor) + "</ie>";
			}
		}
		
		xmlString += "</shp>";
		
		return xmlString;
	}
	
	/// <summary>
	/// Deep copy of points and settings. Empty lists leave the new object's own empty lists in
	/// place.
	/// </summary>
	public LevelBoundaryShapeData Clone(){
		LevelBoundaryShapeData boundaryShapeData = new LevelBoundaryShapeData();
		
		int pointsCount = points.Count;
		if (pointsCount > 0){
			boundaryShapeData.points = new List<LevelShapePointData>(pointsCount);
			for (int i = 0; i < pointsCount; i++) {
				boundaryShapeData.points.Add(points[i].Clone());
			}
		}
		
		if (ironEdgeSettings!=null){
			int edgeSettingsCount = ironEdgeSettings.Count;
			if (edgeSettingsCount > 0){
				boundaryShapeData.ironEdgeSettings = new List<LevelObjectActionSettings>(edgeSettingsCount);
				for (int i = 0; i < edgeSettingsCount; i++) {
					boundaryShapeData.ironEdgeSettings.Add(ironEdgeSettings[i].Clone());
				}
			}
		}
		
		return boundaryShapeData;
	}
}

[System.Serializable]
public class LevelShapePointData{
	public Vector2 point;
	public ShapePointType type;
	public LevelShapePointData(Vector2 aPoint){
		point = aPoint;
		type = ShapePointType.Normal;
	}
	
	public LevelShapePointData(Vector2 aPoint, ShapePointType aType){
		point = aPoint;
		type = aType;
	}
	
	/// <summary>
	/// Produces "x,y,type" relative to origin, with the enum written as an integer. Point (5,2) of
	/// type 1 with origin (1,1) gives "4,1,1".
	/// </summary>
	public string GetXMLString(Vector2 origin){
		return (point.x - origin.x).ToString(CultureInfo.InvariantCulture) + "," + (point.y - origin.y).ToString(CultureInfo.InvariantCulture) + "," + (int)type;
	}
	
	public LevelShapePointData Clone(){
		return new LevelShapePointData(point, type);
	}
	
	/// <summary>
	/// Shoelace formula: sums the cross products of consecutive points, wrapping the last point
	/// back to the first with the modulo. The absolute value makes winding direction irrelevant.
	/// Square (0,0),(2,0),(2,2),(0,2) sums 0+4+4+0=8, giving 4; an empty array gives 0.
	/// </summary>
	public static float ShapeArea(LevelShapePointData[] points){
    	float area = 0;
    	int num = points.Length;
    	for (int i = 0; i < num; ++i){
    		Vector2 p1 = points[i].point;
    		Vector2 p2 = points[(i+1)%num].point;
    		area += p1.x * p2.y - p2.x * p1.y;
    	}
    	return Mathf.Abs(area) / 2;
	}
}

/// <summary>
/// Base for placed objects: name, position, optional movement path, and the unbinded flag.
/// Subclasses parse and serialize their own tags around these.
/// </summary>
[System.Serializable]
public class LevelObjectData{
	[SerializeField] protected string	_name;
	[SerializeField] protected Vector2	_position;
	[SerializeField] protected PathData	_pathData;
	[SerializeField] protected bool		_unbinded;
	
	public LevelObjectData(){}
	
	public LevelObjectData(string name, Vector2 position){
		_name = name;
		_position = position;
	}
	
	/// <summary>
	/// Reads only the shared tags. Subclass constructors pass the same node list here first, then
	/// read their own tags in a second loop.
	/// </summary>
	public LevelObjectData(XmlNodeList xmlNodes){
		foreach(XmlNode xmlNode in xmlNodes){
			switch (xmlNode.Name){
				case "p":
					_position = Utils.ParseVector2(xmlNode.InnerText);
					break;
				case "path":
					_pathData = new PathData(xmlNode.ChildNodes);
					break;
				case "ub":
					_unbinded = true;
					break;
			}
		}
	}
	
	public virtual string name{
		set {_name = value;}
		get {return _name;}
	}
	
	public virtual Vector2 position{
		set {_position = value;}
		get {return _position;}
	}
	
	public virtual PathData pathData{
		set {_pathData = value;}
		get {return _pathData;}
	}
	
	public virtual bool unbinded{
		set {_unbinded = value;}
		get {return _unbinded;}
	}
	
	/// <summary>
	/// Moves the object to the point at pathData.positionOnPath along the path through
	/// iTween.PointOnPath. The Vector3 result drops its z when stored as Vector2. Leaves the
	/// position unchanged when there is no path or the path has no points.
	/// </summary>
	public virtual void UpdatePositionOnPath(){
		if (_pathData == null)
			return;
		
		List<Vector3> points = _pathData.points;
		if (points == null || points.Count == 0)
			return;
		
		_position = iTween.PointOnPath(_pathData.points.ToArray(), _pathData.positionOnPath);
	}
	
	/// <summary>
	/// Adds the offset to the object position and to its path points.
	/// </summary>
	public void UpdatePointsByPosition(Vector2 position){
		_position+=position;
		if (_pathData != null){
			_pathData.UpdatePointsByPosition(position);
		}
	}
	
	#region Serialize
	/// <summary>
	/// Writes the position relative to origin, the path only when it has at least two points, and
	/// the flag only when set. Subclasses pass withNodeTag false to embed these tags inside their
	/// own element instead of an &lt;obj&gt; wrapper.
	/// </summary>
	protected string GetXMLString(Vector2 origin, bool withNodeTag, bool forLevelEditor){
		string xmlString = "<p>" + (_position.x - origin.x).ToString(CultureInfo.InvariantCulture) + "," + (_position.y - origin.y).ToString(CultureInfo.InvariantCulture) + "</p>";
		
		if (_pathData != null && _pathData.points.Count > 1)
			xmlString += _pathData.GetXMLString(origin, forLevelEditor);
		
		if (_unbinded)
			xmlString += "<ub />";
		
		if (withNodeTag)
			xmlString = "<obj>" + xmlString + "</obj>";
		
		return xmlString;
	}
	#endregion
	
	/// <summary>
	/// Copies only the base fields, including a deep copy of the path. Subclasses hide this with
	/// their own Clone, which rebuilds these fields on the subclass type.
	/// </summary>
	protected LevelObjectData Clone(){
		LevelObjectData objectData = new LevelObjectData();
		objectData.name = _name;
		objectData.position = _position;
		objectData.unbinded = _unbinded;
		if (_pathData != null){
			objectData.pathData = _pathData.Clone();
		}
		return objectData;
	}
}

/// <summary>
/// Electric pod: an id, the id of a linked pod in connectId, a color index, an optional angle
/// motion, and electricity timing.
/// </summary>
[System.Serializable]
public class LevelElectricPodData : LevelObjectData{
	public int id;
	public int connectId;
	public int color;
	public bool moving;
	public ElectricPod.ElectricPodAngleType angleType;
	public float angleStart;
	public float angle;
	public bool waitShapesToDiscard;
	public bool electricityOn;
	public float electricityDelay;
	public float electricityDurationOn;
	public float electricityDurationOff;
	
	public LevelElectricPodData(){}
	/// <summary>
	/// Sets everything except the angle fields, which keep their defaults.
	/// </summary>
	public LevelElectricPodData(string name,
								int anId,
								int aConnectId,
								int aColor,
								Vector2 aPosition,
								bool aWaitShapesToDiscard,
								bool anElectricityOn,
								float anElectricityDelay,
								float anElectricityDurationOn,
								float anElectricityDurationOff,
								bool unbinded,
								bool aMoving)
								: base(name, aPosition){
		id = anId;
		connectId = aConnectId;
		color = aColor;
		moving = aMoving;
		waitShapesToDiscard = aWaitShapesToDiscard;
		electricityOn = anElectricityOn;
		electricityDelay = anElectricityDelay;
		electricityDurationOn = anElectricityDurationOn;
		electricityDurationOff = anElectricityDurationOff;
		_unbinded = unbinded;
	}
	
	/// <summary>
	/// The boolean tags are true only when their text is exactly "1". Note that "a1" fills angle
	/// and "a2" fills angleStart.
	/// </summary>
	public LevelElectricPodData(XmlNodeList xmlNodes): base(xmlNodes){
		foreach(XmlNode xmlNode in xmlNodes){
			switch (xmlNode.Name){
				case "id":
					id = int.Parse(xmlNode.InnerText);
					break;
				case "cId":
					connectId = int.Parse(xmlNode.InnerText);
					break;
				case "c":
					color = int.Parse(xmlNode.InnerText);
					break;
				case "m":
					moving = xmlNode.InnerText == "1";
					break;
				case "at":
					angleType = (ElectricPod.ElectricPodAngleType)int.Parse(xmlNode.InnerText);
					break;
				case "a1":
					angle = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "a2":
					angleStart = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "wsd":
					waitShapesToDiscard = xmlNode.InnerText == "1";
					break;
				case "eon":
					electricityOn = xmlNode.InnerText == "1";
					break;
				case "ed":
					electricityDelay = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "edon":
					electricityDurationOn = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "edoff":
					electricityDurationOff= float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
			}
		}
	}
	
	#region Serialize
	/// <summary>
	/// Writes the pod's own tags, then the shared base tags inside the same &lt;epod&gt; element.
	/// </summary>
	public string GetXMLString(Vector2 origin, bool forLevelEditor){
		string xmlString = "<epod>";
		
		xmlString += "<id>" + id + "</id>";
		xmlString += "<cId>" + connectId + "</cId>";
		xmlString += "<c>" + color + "</c>";
		// Angle data is written only for a moving pod, so a non-moving pod reloads with default
		// angle values.
		if (moving){
			xmlString += "<m>1</m>";
			xmlString += "<at>"+ (int)angleType + "</at>";
			xmlString += "<a1>"+ angle.ToString(CultureInfo.InvariantCulture) + "</a1>";
			xmlString += "<a2>"+ angleStart.ToString(CultureInfo.InvariantCulture) + "</a2>";
		}
		
		if (waitShapesToDiscard)
			xmlString += "<wsd>1</wsd>";
		
		// The three-argument call binds to the protected base overload; false keeps the shared
		// tags unwrapped inside <epod>.
		xmlString += GetXMLString(origin, false, forLevelEditor);
		
		// Electricity settings are written only when connectId is -1 or above's complement, that
		// is greater than -1. With connectId -1 they are dropped and reload as false and 0.
		if (connectId > -1){
			if (electricityOn)
				xmlString += "<eon>1</eon>";
			if (electricityDelay > 0)
				xmlString += "<ed>" + electricityDelay.ToString(CultureInfo.InvariantCulture) + "</ed>";
			if (electricityDurationOn > 0)
				xmlString += "<edon>" + electricityDurationOn.ToString(CultureInfo.InvariantCulture) + "</edon>";
			if (electricityDurationOff > 0)
				xmlString += "<edoff>" + electricityDurationOff.ToString(CultureInfo.InvariantCulture) + "</edoff>";
		}
			
		
		xmlString += "</epod>";
		
		return xmlString;
	}
	#endregion
	
	
	/// <summary>
	/// Hides the base Clone with new and copies every field, including a deep copy of the path.
	/// </summary>
	public new LevelElectricPodData Clone(){
		LevelElectricPodData electricPodData = new LevelElectricPodData();
		electricPodData.name = _name;
		electricPodData.position = _position;
		electricPodData.unbinded = _unbinded;
		if (pathData != null){
			electricPodData.pathData = _pathData.Clone();
		}
		
		electricPodData.id = id;
		electricPodData.connectId = connectId;
		electricPodData.color = color;
		electricPodData.moving = moving;
		electricPodData.angle = angle;
		electricPodData.angleStart = angleStart;
		electricPodData.angleType = angleType;
		electricPodData.waitShapesToDiscard = waitShapesToDiscard;
		electricPodData.electricityOn = electricityOn;
		electricPodData.electricityDelay = electricityDelay;
		electricPodData.electricityDurationOn = electricityDurationOn;
		electricPodData.electricityDurationOff = electricityDurationOff;
		return electricPodData;
	}
	
	/// <summary>
	/// Linear search returning the first pod with the id, so with duplicate ids the earliest wins.
	/// A null list returns null.
	/// </summary>
	public static LevelElectricPodData Find(List<LevelElectricPodData> pods, int id){
		if (pods == null)
			return null;
		
		foreach(LevelElectricPodData pod in pods){
			if (pod.id == id)
				return pod;
		}
		
		return null;
	}
	
	/// <summary>
	/// Searches only the level-wide pod list, not the pods placed on shapes.
	/// </summary>
	public static LevelElectricPodData FindOutOfShape(LevelData levelData, int id){
		if (levelData == null)
			return null;
		
		//search in out of shape
		LevelElectricPodData outPodData = LevelElectricPodData.Find(levelData.electricPods, id);
		if (outPodData != null)
			return outPodData;		
		
		return null;
	}
	
	/// <summary>
	/// Searches each shape's pods in shape order and returns the first match. Level-wide pods are
	/// not searched.
	/// </summary>
	public static LevelElectricPodData FindOnShape(LevelData levelData, int id){
		if (levelData == null)
			return null;
		
		if (levelData.shapes != null){
			foreach(LevelShapeData shapeData in levelData.shapes){
				LevelElectricPodData podData = LevelElectricPodData.Find(shapeData.electricPods, id);
				if (podData != null)
					return podData;
			}
		}
		return null;
	}
}
