/*
 * Plain data component: a feature map texture plus blend and ambient settings.
 */
using UnityEngine;

public class FeatureMapTexture : MonoBehaviour
{
  public Texture2D FeatureMap = null;

  public Color BlendColor;
  public float BlendFactor = 0.0f;

  public Color Ambient;
  public bool UseAmbient = false;
}
