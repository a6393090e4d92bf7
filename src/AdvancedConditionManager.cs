/*
 * Shows a command's conditions in a modal window as pooled template instances, one per filtered
 * condition. Open must run first, since it stores the view model and command that the other
 * methods read. Delete edits the condition list, then OnChange notifies the view model and
 * redraws.
 */
using Assets.Scripts.Entities;
using System.Collections.Generic;
using Michsky.UI.ModernUIPack;
using UnityEngine;
using Scorpion.Entities;

public class AdvancedConditionManager : Singleton<AdvancedConditionManager> {
    public ModalWindowManager ModalWindowManager;
    public ConditionTemplate ConditionTemplate;

    public Transform ConditionListRoot;

    private List<ConditionTemplate> ConditionTemplatePool = new List<ConditionTemplate>();

    internal IConditionalViewModel ViewModel;
    internal IConditional Command;
    
    internal void OnChange() {
        ViewModel.OnExternalChange();
        Refresh();
    }

    public void Open(IConditionalViewModel vm, IConditional command) {
        ViewModel = vm;
        Command = command;

        ModalWindowManager.OpenWindow();
        Refresh();
    }

    public void Refresh() {
        int i = 0;
        foreach (CodeblockCommandCondition condition in Command.FilteredConditions()) {
            if (i >= ConditionTemplatePool.Count) {
                // ConditionIndex is set on the template before cloning, so each new instance keeps
                // its position; the pool never shrinks, and surplus entries are only hidden below.
                ConditionTemplate.ConditionIndex = i;
                ConditionTemplatePool.Add(Instantiate(ConditionTemplate, ConditionListRoot, false));
            }
            ConditionTemplatePool[i].gameObject.SetActive(true);

            i++;
        }

        for (; i < ConditionTemplatePool.Count; i++) {
            ConditionTemplatePool[i].gameObject.SetActive(false);
        }

        ViewModel.RefreshUI();
    }

    internal void Delete(CodeblockCommandCondition condition) {
        int index = Command.Conditions.IndexOf(condition);

        if (index == -1) {
            return;
        }

        // When the final condition of several is removed, the one before it becomes the last, so
        // its ComparisonNext is set to End.
        if (Command.Conditions.Count > 1 && index == Command.Conditions.Count - 1) {
            Command.Conditions[index - 1].ComparisonNext = ComparisonNext.End;
        }

        Command.Conditions.Remove(condition);
        OnChange();
    }
}
