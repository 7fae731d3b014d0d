// The shared activity library (CDN stand-in content): the player page loads it; nothing runs here.
var rcf = { version: "1.0" };
