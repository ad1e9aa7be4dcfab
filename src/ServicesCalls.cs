/*
 * Three enums that label calls to user, achievement and tournament services, from authentication
 * and subscription checks to rankings.
 */
using UnityEngine;

public enum UserServicesCalls
{
	AuthCall,
	CreateCall,
	UpdateCall,
	DeleteCall,
	FindCall,
	ResetPasswordCall,
	CreateSubsctiptionCall,
	HasActiveSubscriptionCall,
	CurrentSubscriptionCall
}

public enum AchievementServicesCalls
{
	CreateAchievementCall,
	GetAchievementCall,
	FindAchievementCall
}

public enum TournamentServicesCalls
{
	SavePointsCall,
	RetrievePlayerRankingInTournamentCall,
	GetTournamentCall,
	GetActiveTournamentsCall,
	GetPreviousTournamentsCall,
	GetTournamentRankingCall
}
