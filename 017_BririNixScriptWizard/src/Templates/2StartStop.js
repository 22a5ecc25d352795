// Start and stop
// Counts the starts of the object and lets its elements play on; its variables are properties of the script.

var startCount = 0;
var enabled = true;

function OnStart(tStart, tDuration) {
    startCount++;
    return !enabled;
}

function OnStop(tStop, tDuration) {
    return false;
}

function OnAbort(tDuration) {
    return false;
}
