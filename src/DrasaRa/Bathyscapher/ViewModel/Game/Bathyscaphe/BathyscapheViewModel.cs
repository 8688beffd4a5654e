/*
 * Reads a bathyscaphe's layout from JSON: an overall offset, plus a position, a pivot and a z
 * index for each of the engine, booster, hold and harvester parts. Each part's three values come
 * from keys named after it. DetailViewModel turns those nodes into two vectors and an integer.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;
using UnityEngine;

namespace DrasaRa.Bathyscapher.ViewModel.Game.Bathyscaphe
{
  public class BathyscapheViewModel : BaseEntity
  {
    /// <summary>
    /// These key strings must match the configuration JSON exactly. Renaming a key there needs the
    /// same change here.
    /// </summary>
    private const string xKey = "x";
    private const string yKey = "y";
    private const string offsetKey = "offset";
    private const string engineOffsetKey = "engine_offset";
    private const string engineAnchorKey = "engine_anchor";
    private const string boosterOffsetKey = "booster_offset";
    private const string boosterAnchorKey = "booster_anchor";
    private const string holdOffsetKey = "hold_offset";
    private const string holdAnchorKey = "hold_anchor";
    private const string harvesterOffsetKey = "harvester_offset";
    private const string harvesterAnchorKey = "harvester_anchor";
    private const string engineZIndexKey = "engine_z_index";
    private const string boosterZIndexKey = "booster_z_index";
    private const string holdZIndexKey = "hold_z_index";
    private const string harvesterZIndexKey = "harvester_z_index";

    public readonly DetailViewModel engine;
    public readonly DetailViewModel booster;
    public readonly DetailViewModel hold;
    public readonly DetailViewModel harvester;
    public readonly Vector2 offset;

    public BathyscapheViewModel(JSONNode node) : base(node)
    {
      // Example: for the engine, node["engine_offset"] = {"x": 4, "y": -2} becomes engine.position
      // (4, -2). node["engine_anchor"] becomes its pivot, and node["engine_z_index"] becomes its
      // zIndex.
      engine = new DetailViewModel(node[engineOffsetKey], node[engineAnchorKey], node[engineZIndexKey]);
      booster = new DetailViewModel(node[boosterOffsetKey], node[boosterAnchorKey], node[boosterZIndexKey]);
      hold = new DetailViewModel(node[holdOffsetKey], node[holdAnchorKey], node[holdZIndexKey]);
      harvester = new DetailViewModel(node[harvesterOffsetKey], node[harvesterAnchorKey], node[harvesterZIndexKey]);

      // The offset for the whole vehicle is a separate {x, y} object under "offset", not tied to
      // any part.
      offset = new Vector2(node[offsetKey][xKey].AsFloat, node[offsetKey][yKey].AsFloat);
    }
  }

  /// <summary>
  /// Placement of one part, fixed at construction. The offset node supplies the position, and the
  /// anchor node supplies the pivot.
  /// </summary>
  public class DetailViewModel
  {
    private const string xKey = "x";
    private const string yKey = "y";

    public readonly Vector2 position;
    public readonly Vector2 pivot;
    public readonly int zIndex;

    public DetailViewModel(JSONNode positionNode, JSONNode pivotNode, JSONNode zIndexNode)
    {
      position = new Vector2(positionNode[xKey].AsFloat, positionNode[yKey].AsFloat);
      pivot = new Vector2(pivotNode[xKey].AsFloat, pivotNode[yKey].AsFloat);
      zIndex = zIndexNode.AsInt;
    }
  }
}
