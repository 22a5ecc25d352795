// Empty script
// The handlers a title object's script may have, all commented out: the elements play as without a script.

// Each element of the object is a global of its name (Start, Stop, Abort, Status, ['Property'] ...),
// the object itself is TitleObject. A handler the script has takes the call over from the elements;
// OnStart, OnStop and OnAbort may return false to let the elements play on as well.

// function OnStart(tStart, tDuration) { }
// function OnStop(tStop, tDuration) { }
// function OnAbort(tDuration) { }
// function OnGetStatus() { return 2; }
// function OnGetLoopped() { return false; }
// function OnGetTaskInfo(fileName) { return { duration: 0, loop: false, firstStop: 0 }; }
// function OnGetPlayInfo() { return { currTime: 0, restTime: 0, allDuration: 0, loopped: false }; }
// function GetTaskFilter() { return 'Text files (*.txt)|*.txt'; }
