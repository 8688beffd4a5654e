/*
 * Parses an ocean description from JSON: a patch colour, a patch height and a numbered sequence of
 * layers. Each layer is an array of four floats. OceanContainer builds an Ocean from each node
 * passed to its CreateEntity.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

namespace DrasaRa.Bathyscapher.ViewModel.Game.Oceans
{
  public class Ocean : BaseEntity
  {
    private Color patchColor;
    private OceanLayer[] layers;

    public Ocean(JSONNode node) : base(node)
    {
      var patchNode = node["patch"];
      // The colour is read from an HTML-style colour string, such as "#RRGGBB".
      ColorUtility.TryParseHtmlString(patchNode["color"].Value, out patchColor);
      PatchHeight = patchNode["height"].AsInt;

      List<OceanLayer> layersBuffer = new List<OceanLayer>();
      bool foundAllLayers = false;
      int index = 1;
      // Layers are read as layer1, layer2 and so on, and the scan stops at the first key that is
      // missing or tagged None. For example, with layer1, layer2 and layer4 present, only two
      // layers are kept.
      while (!foundAllLayers)
      {
        var layerNode = node[string.Format("layer{0}", index)];
        if (layerNode == null || layerNode.Tag == JSONNodeType.None)
        {
          foundAllLayers = true;
        }
        else
        {
          layersBuffer.Add(new OceanLayer(layerNode));
        }

        index++;
      }
      layers = layersBuffer.ToArray();
    }

    public Color PatchColor
    {
      get
      {
        return patchColor;
      }
    }

    public int PatchHeight
    {
      get;
      private set;
    }

    public int LayersCount
    {
      get
      {
        return layers != null ? layers.Length : 0;
      }
    }

    /// <summary>
    /// Zero-based: this[0] is the layer read from "layer1".
    /// </summary>
    public OceanLayer this[int index]
    {
      get
      {
        return layers[index];
      }
    }
  }

  public sealed class OceanContainer : EntitiesContainer<Ocean>
  {
    public OceanContainer(JSONNode node) : base(node)
    {
    }

    protected override Ocean CreateEntity(JSONNode node)
    {
      return new Ocean(node);
    }
  }

  public class OceanLayer
  {
    public readonly float speed;
    public readonly float minDistance;
    public readonly float maxDistance;
    public readonly float patch;

    /// <summary>
    /// The layer node is a positional array [speed, minDistance, maxDistance, patch]. For example,
    /// [1.5, 10, 40, 0.3] gives speed 1.5 and patch 0.3.
    /// </summary>
    public OceanLayer(JSONNode layerNode)
    {
      speed = layerNode[0].AsFloat;
      minDistance = layerNode[1].AsFloat;
      maxDistance = layerNode[2].AsFloat;
      patch = layerNode[3].AsFloat;
    }
  }
}
