/*
 * Opens the native share sheet through a static instance set in Awake. ShareImage attaches a
 * screenshot and a fixed store link, while ShareURL shares the given link instead. Both anchor the
 * popover at the last touch position.
 */
using UnityEngine;

public class ShareController : MonoBehaviour {
  public static ShareController current;

  private string shareTitle;
  private string shareCaption;

  void Awake() {
    // The last instance to wake replaces any earlier one as current.
    current = this;
  }

  public void ShareImage(string newTitle, string m_shareMessage) {
    string storeUrl = "market://details?id=com.calbevia.starbattleships";

    shareTitle = newTitle;
    shareCaption = m_shareMessage;

    VoxelBusters.NativePlugins.ShareSheet shareSheet = new VoxelBusters.NativePlugins.ShareSheet();
    shareSheet.Text = m_shareMessage;
    shareSheet.URL = storeUrl;
    shareSheet.AttachScreenShot();
    NPBinding.UI.SetPopoverPointAtLastTouchPosition();
    NPBinding.Sharing.ShowView(shareSheet, null);
  }

  public void ShareURL(string newTitle, string m_shareMessage, string m_shareURL) {
    shareTitle = newTitle;
    shareCaption = m_shareMessage;

    VoxelBusters.NativePlugins.ShareSheet shareSheet = new VoxelBusters.NativePlugins.ShareSheet();
    shareSheet.Text = m_shareMessage;
    shareSheet.URL = m_shareURL;
    NPBinding.UI.SetPopoverPointAtLastTouchPosition();
    NPBinding.Sharing.ShowView(shareSheet, null);
  }
}
