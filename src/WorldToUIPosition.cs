using UnityEngine;

/// <summary>
/// Keeps this UI object placed over a world object by mapping it through the game camera and then
/// the UI camera.
/// </summary>
public class WorldToUIPosition : MonoBehaviour
{
  /// <summary>
  /// MapControl上にアイコン画像を載るパーツのトランスフォームです
  /// </summary>
  Transform parentTransform;

  Camera mGameCamera;   //ゲームカメラ
  Camera mUICamera;     //UIカメラ
  
  /// <summary>
  /// 以前使われていた追跡対象オブジェクトのTransformです
  /// </summary>
  Transform prevTargetObject;

  void Start()
  {
  }

  /// <summary>
  /// Updates the position of the icon.
  /// </summary>
  void Update()
  {
    // MapControl上のオブジェクトが設定されていないときは実行しない
    if (parentTransform == null)
      return;
    
    UpdatePosition();
  }

  /// <summary>
  /// 追跡対象のオブジェクトから、対象のTransformを取得して、
  /// アイコン画像するパーツのTransformに設定します。
  /// </summary>
  /// <param name='parentObj'>
  /// Parent object with MinimapDragCamera script attached.
  /// </param>
  public void SetParent(GameObject parentObj)
  {
    if (parentObj != null)
    {
      parentTransform = parentObj.transform;
      UpdatePosition();
    }
    else
    {
      parentTransform = null;
    }
  }

  /// <summary>
  /// Updates the icon position.
  /// </summary>
  public void UpdatePosition()
  {
    // The cameras are looked up only when the target changes, because finding a camera for a layer
    // costs a search every frame.
    if (prevTargetObject != parentTransform)
    {
      // 前回設定された対象オブジェクトが変わったら
      // カメラを選択する。
      mGameCamera = NGUITools.FindCameraForLayer(parentTransform.gameObject.layer);
      mUICamera = NGUITools.FindCameraForLayer(gameObject.layer);
    }

    //最適化のため、別のローカル変数に収める！！
    Vector3 pos = mGameCamera.WorldToViewportPoint(parentTransform.position);
    // Viewport coordinates run from 0 to 1 with the origin at a corner; subtracting 0.5 moves the
    // origin to the screen centre, e.g. (0.75, 0.5) becomes (0.25, 0), a quarter-width right of
    // centre.
    pos.x -= 0.5f;
    pos.y -= 0.5f;
    Vector3 worldPos = mUICamera.ViewportToScreenPoint(pos);
    // The depth is set from the UI camera's z position, negated, rather than from the viewport
    // depth.
    worldPos.z = -mUICamera.transform.position.z;
    
    this.transform.localPosition = worldPos;
  }
}
