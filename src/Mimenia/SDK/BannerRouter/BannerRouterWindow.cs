/*
 * Shows one promoted banner in a window. On each show it picks a random banner different from the
 * last one, passes it to the button and reports the impression. It follows router updates only
 * while it is visible.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.BannerRouter {
    public class BannerRouterWindow:WindowBase {
        public BannerButton bannerButton;
        public Text infoText;
        protected LoadedFile myFile;

        protected override void Awake() {
            base.Awake();
        }

        protected void UpdateBanners(bool hasNew) {
            LoadBanner();
        }

        protected void LoadBanner(string _checksum = "") {
            // A given checksum selects that banner, or a random one if it is not found. Otherwise
            // the previous checksum is excluded to avoid repeats.
            myFile = string.IsNullOrEmpty(_checksum) ? BannerRouter.GetRandomBanner(myFile == null ? string.Empty : myFile.check) : BannerRouter.FindBanner(_checksum);
        }

        public override void OnShow() {
            base.OnShow();
            // Unsubscribed in OnHide, so updates are handled only while the window is open.
            BannerRouter.Updated+=UpdateBanners;
            LoadBanner();
            bannerButton.init(myFile);
            BannerRouter.SetEvent(RouterEvent.SHOWB,myFile.check);
            if(infoText!=null)
                infoText.text=BannerRouter.instance.InstallRewardRubies.ToString();
        }

        public override void OnHide() {
            base.OnHide();
            BannerRouter.Updated-=UpdateBanners;
        }
    }
}
