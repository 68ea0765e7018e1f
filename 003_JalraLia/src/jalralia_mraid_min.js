/* The MRAID API for the ad's own script (window.mraid): what the bridge reports, event listeners, and the commands,
   which the bridge sends to the SDK. */
(function (view) {
    var listeners = {};
    var api = window.mraid = {
        getVersion: function () { return '1.0'; },
        getState: function () { return view.state; },
        isViewable: function () { return view.viewable; },
        getPlacementType: function () { return view.placement; },
        getOrientation: function () { return view.orientation; },
        getScreenSize: function () { return view.screenSize; },
        getExpandProperties: function () {
            var copy = {};
            for (var name in view.expandProperties) copy[name] = view.expandProperties[name];
            return copy;
        },
        addEventListener: function (event, listener) { (listeners[event] = listeners[event] || []).push(listener); },
        removeEventListener: function (event, listener) {
            var list = listeners[event] || [];
            for (var i = list.length - 1; i >= 0; i--) if (!listener || list[i] === listener) list.splice(i, 1);
        }
    };
    ('expand close setExpandProperties useCustomClose open openExternal asyncPing sendMail makeCall sendSMS log playAudio pauseAudio ' +
     'muteAudio unMuteAudio seekAudio setAudioVolume playVideo pauseVideo muteVideo unMuteVideo seekVideo setVideoVolume closeVideo ' +
     'hideVideo showVideo').split(' ').forEach(function (command) { api[command] = view[command]; });
    view.onEvent = function (event) {
        var args = Array.prototype.slice.call(arguments, 1), list = (listeners[event] || []).slice();
        for (var i = 0; i < list.length; i++) list[i].apply(api, args);
    };
})(window.mraidview);
