/*
 * Sets up parallax background layers for a camera. Every layer first gets the camera, then each
 * index present in both layers and layerDatas also receives that entry's sprite, offset, ratio and
 * repeat settings.
 */
using System.Collections.Generic;
using UnityEngine;

public class TitleCamera : MonoBehaviour
{
    public TargetTracker targetTracker;

    public ParallaxScrollLayer[] layers = new ParallaxScrollLayer[]{
    };
    // --- Input Fields
    public List<ScrollLayerData> layerDatas = new List<ScrollLayerData>();

    public Camera Camera { get; private set; }

    private void Awake()
    {
        Camera = GetComponent<Camera>();
    }

    private void Start()
    {
        foreach (var layer in layers)
        {
            layer.SetBackground(Camera);
        }
        // Extra entries in either collection are skipped; for example, three layers and two datas
        // configure only layers 0 and 1.
        int slc = Mathf.Min(layers.Length, layerDatas.Count);
        for (int i = 0; i < slc; i++)
        {
            ScrollLayerData data = layerDatas[i];

            layers[i].SetBackground(Camera, data.sprite, data.offset, data.ratio, data.repeatX, data.repeatY);
        }
    }
}
