// The start: plays the device for the app (filled in with the Android stand-in).
return;
