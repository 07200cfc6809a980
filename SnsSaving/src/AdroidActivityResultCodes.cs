/*
 * Activity result codes where success is -1 and cancel is zero.
 */
using UnityEngine;

public enum AdroidActivityResultCodes : int {
    RESULT_OK = -1,
    RESULT_CANCELED = 0,
    RESULT_FIRST_USER = 1
};
