using UnityEngine;

/// <summary>
/// One star goal of a career race: a kind of result and the value to reach (a rank, a time in
/// seconds, a count or an amount of cash, as the kind says).
/// </summary>
[System.Serializable]
public class Goal
{
	public RaceGoal goal;
	public float value;

	public Goal(RaceGoal goal, float value)
	{
		this.goal = goal;
		this.value = value;
	}

	/// <summary>
	/// The goal in the current language: the text "str_goal_" + kind, where %VALUE% stands for the value.
	/// </summary>
	public string GetDescription()
	{
		string sText = lwLangManager.GetInstance().GetString("str_goal_" + goal);
		return sText.Replace("%VALUE%", value.ToString());
	}
}
