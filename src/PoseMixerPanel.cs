using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The inspector panel of the selected pose mixer: a PoseMixerViewSubcell row for each of its
/// target poses, whose sliders follow the mixer's current blend.
/// </summary>
public class PoseMixerPanel : MonoBehaviour
{
    [SerializeField]
    private PoseMixerViewSubcell subcellTemplate;

    private PoseMixer shownMixer;
    private List<PoseMixerViewSubcell> subcells = new List<PoseMixerViewSubcell>();

    void Update()
    {
        PoseMixer poseMixer = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() as PoseMixer;
        if (poseMixer != shownMixer)
        {
            Show(poseMixer);
        }
        IAnimatableDriverTarget target = poseMixer?.GetAnimatableDriver().GetCurrentTarget();
        subcells.ForEach(s => s.UpdateView(target));
    }

    private void Show(PoseMixer poseMixer)
    {
        foreach (PoseMixerViewSubcell subcell in subcells)
        {
            subcell.DeregisterSelectableView();
            Destroy(subcell.gameObject);
        }
        subcells.Clear();
        shownMixer = poseMixer;
        if (poseMixer == null)
        {
            return;
        }
        foreach (TargetPose tp in poseMixer.targetPoses)
        {
            PoseMixerViewSubcell subcell = Instantiate(subcellTemplate, transform);
            subcell.gameObject.SetActive(true);
            subcell.GetComponentInChildren<Slider>().onValueChanged.AddListener(subcell.HandleSlide);
            subcell.Configure(poseMixer, tp, true);
            subcells.Add(subcell);
        }
    }
}
