/*
 * Harmony postfix on SkillsDialog.Setup that rewrites each shown skill's bonus label after the
 * dialog is filled. The label becomes the effective skill level minus the whole part of the base
 * level, with a sign. Rows are paired with skills by index.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace RunasDeYggdrasil.Visuals;

[HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Setup))]
internal static class SkillBonusFix
{
    private static void Postfix(SkillsDialog __instance, Player player)
    {
        if (player == null)
            return;
        var skills = player.GetSkills().GetSkillList();
        // Element i is taken to show skill i, and the loop stops at the shorter of the two lists.
        for (var i = 0; i < skills.Count && i < __instance.m_elements.Count; i++)
        {
            var skill = skills[i];
            var bonus = Utils.FindChild(__instance.m_elements[i].transform, "bonustext");
            // Hidden bonus labels are left alone, so only rows that Setup marked as having a bonus
            // change.
            if (bonus == null || !bonus.gameObject.activeSelf)
                continue;
            var total = player.GetSkills().GetSkillLevel(skill.m_info.m_skill);
            // With a base of 20.7 and a total of 23.4, the shown bonus is 23.4 - 20 = 3.4, which
            // formats as "+3". A zero uses the first section and shows "+0".
            var integer = Mathf.Floor(skill.m_level);
            var text = bonus.GetComponent<TMP_Text>();
            if (text != null)
                text.text = (total - integer).ToString("+0;-0");
        }
    }
}
