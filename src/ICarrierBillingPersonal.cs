/*
 * Carrier billing contract keyed by user id; the subscribe and pin calls return strings and report
 * success through an out int.
 */
using UnityEngine;

public interface ICarrierBillingPersonal
{
	string initialize(string userId);
	string getAni();
	string suscribePersonal(string userId, out int success);
	string checkPinPersonal(string userId, string pin, out int success);
	string discardPinPersonal(string userId, string pin, out int success);
}
