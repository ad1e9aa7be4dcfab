/*
 * Four round kinds: first and second reinforcement rounds, first attack round, and normal round.
 */
using UnityEngine;

public enum RoundType
{
	FIRST_REINFORCEMENTS_ROUND, SECOND_REINFORCEMENTS_ROUND, FIRST_ATTACK_ROUND, NORMAL_ROUND
}
