/*
 * Fans scheme state out to every SchemeItemPainter among its children. It also merges the
 * detail-selection streams of every SchemePartController child into one OnDetailSelected stream.
 * Both are gathered once in Awake, so children added later are not included.
 */
using System;
using System.Linq;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info
{
    public class SchemeController : MonoBehaviour
    {
        private SchemeItemPainter[] painters;
        [SerializeField] private GameObject additionalInfo;

        public IObservable<DetailType> OnDetailSelected { get; private set; }

        
        private CompositeDisposable disposable = new CompositeDisposable();

        private void Awake()
        {
            this.painters = this.GetComponentsInChildren<SchemeItemPainter>();
            var allControllers = this.GetComponentsInChildren<SchemePartController>();
            // OnDetailSelected stays null until Awake has run, so subscribers such as the info
            // panel's Start must come after it.
            this.OnDetailSelected = allControllers.Select(c => c.OnDetailSelected).ToList().Merge();                
        }

        private void OnDestroy()
        {
            this.disposable?.Dispose();
            this.disposable = null;
        }

        public void SetDetailFullUpgraded(DetailType type, bool upgraded)
        {
            foreach (var painter in this.painters)
            {
                painter.OnDetailWithTypeFullUpgraded(type, upgraded);
            }
        }

        public void SetDetailType(DetailType type)
        {
            foreach (var painter in this.painters)
            {
                painter.OnTypeSelected(type);
            }
            
            // The additional info object is shown only when no detail type is selected.
            this.additionalInfo.SetActive(type == DetailType.None);
        }
    }
}
