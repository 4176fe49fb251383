using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The inspector panel of the selected pose mixer: a PoseMixerViewSubcell row for each of its
/// target poses, one under the other, whose sliders follow the mixer's current blend.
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
            RectTransform rect = subcell.transform as RectTransform;
            rect.anchoredPosition = new Vector2(0f, -subcells.Count * rect.sizeDelta.y);
            Slider slider = subcell.GetComponentInChildren<Slider>();
            slider.onValueChanged.AddListener(subcell.HandleSlide);
            Join(slider.GetComponent<EventTrigger>(), EventTriggerType.PointerDown, subcell.OnSlideStart);
            Join(slider.GetComponent<EventTrigger>(), EventTriggerType.PointerUp, subcell.OnSlideComplete);
            Join(subcell.GetComponent<EventTrigger>(), EventTriggerType.PointerDown, subcell.OnClickDetails);
            subcell.Configure(poseMixer, tp, true);
            subcells.Add(subcell);
        }
    }

    /// <summary>
    /// Calls a row's handler when its object gets a pointer event of that kind, as the scene's
    /// event triggers do.
    /// </summary>
    private static void Join(EventTrigger trigger, EventTriggerType eventID, UnityAction call)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = eventID };
        entry.callback.AddListener(data => call());
        trigger.triggers.Add(entry);
    }
}
