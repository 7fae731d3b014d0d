/*
 * Shows one slot's scoring state with selected, correct and wrong indicators, all hidden at Awake.
 */
using UnityEngine;
using TORLAVAN.RCF;

public class TestSlot : MonoBehaviour
{
    public GameObject selected;
    public GameObject correct;
    public GameObject wrong;

    void Awake()
    {
        Debug.Log("Set neutral");
        selected.SetActive(false);
        correct.SetActive(false);
        wrong.SetActive(false);
    }

    public void SetItem(ScoredItem scoredItem, bool isLast)
    {
        // A null item is treated like an unscored one; a state not handled here leaves the
        // indicators unchanged.
        if (scoredItem == null || scoredItem.ItemState == ScoredItem.State.Unscored)
        {
            SetNeutral(isLast);
        }
        else if (scoredItem.ItemState == ScoredItem.State.Fail)
        {
            SetWrong(isLast);
        }
        else if (scoredItem.ItemState == ScoredItem.State.Pass)
        {
            SetCorrect(isLast);
        }
    }

    private void SetNeutral(bool isLast)
    {
        // In each state the selected marker shows only for the last slot.
        selected.SetActive(isLast);
        correct.SetActive(false);
        wrong.SetActive(false);
    }

    private void SetWrong(bool isLast)
    {
        selected.SetActive(isLast);
        correct.SetActive(false);
        wrong.SetActive(true);
    }

    private void SetCorrect(bool isLast)
    {
        selected.SetActive(isLast);
        correct.SetActive(true);
        wrong.SetActive(false);
    }
}
