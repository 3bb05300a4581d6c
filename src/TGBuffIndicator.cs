/*
 * Shows one continuous effect as an icon plus a remaining-turn label. SetBuff links or clears the
 * effect and looks up its sprite through the effect and battle-icon tables, while LateUpdate
 * refreshes the turn count.
 */
using UnityEngine;

public class TGBuffIndicator : MonoBehaviour
{
		public TGContinousEffect LinkedBuff;
		public int BuffIndex;
		public bool IsEnabled;
		public UISprite BuffIcon;
		public UILabel RemainTurn;
		public UISprite RemainTime;

		private void Awake()
		{
				gameObject.SetActive(false);
		}

		public void SetBuff(TGContinousEffect InBuff)
		{
				// Passing the already linked buff skips the lookup entirely.
				if (InBuff == LinkedBuff) {
						return;
				}

				if (InBuff == null) {
						LinkedBuff = null;
						gameObject.SetActive(false);
				} else {
						gameObject.SetActive(true);
						LinkedBuff = InBuff;

						// When the effect entry is missing, the previous sprite stays.
						if (TGConteffectsTable.Instance.GetContEff(LinkedBuff.ContEffectIndex) != null) {
								int iconId = TGConteffectsTable.Instance.GetContEff(LinkedBuff.ContEffectIndex).Icon;
								TGBattleiconsTable.BattleIcon icon = TGBattleiconsTable.Instance.GetBattleIcon(iconId);
								if (icon != null) {
										BuffIcon.spriteName = icon.Name;
								} else {
										BuffIcon.spriteName = string.Empty;
								}
						}

						RemainTurn.text = LinkedBuff.RemainTurn.ToString();
				}
		}

		private void LateUpdate()
		{
				if (LinkedBuff == null) {
						return;
				}

				// Counts change elsewhere, so this re-reads them every frame.
				RemainTurn.text = LinkedBuff.RemainTurn.ToString();
		}
}
