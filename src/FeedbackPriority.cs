/*
 * Serializable enum with eight priority values, listed from ErrorCritical to Default.
 */
using System;

[Serializable]
public enum FeedbackPriority
{
	ErrorCritical,
	RewardLarge,
	RewardMedium,
	RewardSmall,
	Tutorial,
	Notification,
	ErrorMinor,
	Default
}
