/* The native bridge of the MRAID ads: the SDK calls the fire functions (each fireXEvent updates what it reports and
   passes event x on to onEvent), and each command goes to the SDK as window.external.notify("command|field|..."). */
window.mraidview = {
    state: 'loading', viewable: false, placement: 'inline', orientation: -1, screenSize: null, screenPosition: null,
    expandProperties: { width: 0, height: 0, useCustomClose: false, isModal: true, lockOrientation: false, orientation: 'portrait' },
    onEvent: function () { },
    send: function () { window.external.notify(Array.prototype.join.call(arguments, '|')); },

    fireReadyEvent: function () { mraidview.onEvent('ready'); },
    fireStateChangeEvent: function (state) { mraidview.state = state; mraidview.onEvent('stateChange', state); },
    fireViewableChangeEvent: function (viewable) { mraidview.viewable = viewable; mraidview.onEvent('viewableChange', viewable); },
    firePlacementChangeEvent: function (placement) { mraidview.placement = placement; mraidview.onEvent('placementChange', placement); },
    fireOrientationChangeEvent: function (angle) { mraidview.orientation = Number(angle); mraidview.onEvent('orientationChange', Number(angle)); },
    fireScreenSizeChangeEvent: function (size) { mraidview.screenSize = size; mraidview.onEvent('screenSizeChange', size); },
    fireScreenPositionChangeEvent: function (position) { mraidview.screenPosition = position || null; mraidview.onEvent('screenPositionChange', position); },
    fireMediaTrackingEvent: function (type, id) { mraidview.onEvent('mediaTracking', type, id); },
    fireMediaTimeUpdateEvent: function (id, time, duration) { mraidview.onEvent('mediaTimeUpdate', id, Number(time), Number(duration)); },
    fireAudioVolumeChangeEvent: function (id, volume) { mraidview.onEvent('audioVolumeChange', id, Number(volume)); },
    fireVideoVolumeChangeEvent: function (id, volume) { mraidview.onEvent('videoVolumeChange', id, Number(volume)); },
    fireMediaErrorEvent: function (id, code) { mraidview.onEvent('mediaError', id, Number(code)); },
    fireErrorEvent: function (message, action) { mraidview.onEvent('error', message, action); },

    expand: function (url) { mraidview.send('expand', url || ''); },
    close: function () { mraidview.send('close'); },
    setExpandProperties: function (properties) {
        for (var name in properties) mraidview.expandProperties[name] = properties[name];
        mraidview.send('setExpandProperties', JSON.stringify(mraidview.expandProperties));
    },
    useCustomClose: function (custom) { mraidview.expandProperties.useCustomClose = !!custom; mraidview.send('useCustomClose', String(!!custom)); },
    open: function (url) { mraidview.send('open', url); },
    openExternal: function (url) { mraidview.send('openExternal', url); },
    asyncPing: function (url) { mraidview.send('asyncPing', url); },
    sendMail: function (to, subject, body) { mraidview.send('email', 'to', to, 'subject', subject, 'body', body); },
    makeCall: function (number) { mraidview.send('phone', 'p', number); },
    sendSMS: function (number, body) { mraidview.send('sms', 'p', number, 'body', body); },
    log: function (text) { mraidview.send('log', text); },

    playAudio: function (url, properties) { mraidview.send('playAudio', url, JSON.stringify(properties || {})); },
    pauseAudio: function (id) { mraidview.send('pauseAudio', id); },
    muteAudio: function (id) { mraidview.send('muteAudio', id); },
    unMuteAudio: function (id) { mraidview.send('unmuteAudio', id); },
    seekAudio: function (id, time) { mraidview.send('seekAudio', JSON.stringify({ id: id, time: time })); },
    setAudioVolume: function (id, volume) { mraidview.send('setAudioVolume', JSON.stringify({ id: id, volume: volume })); },
    playVideo: function (url, properties) { mraidview.send('playVideo', url, JSON.stringify(properties || {})); },
    pauseVideo: function (id) { mraidview.send('pauseVideo', id); },
    muteVideo: function (id) { mraidview.send('muteVideo', id); },
    unMuteVideo: function (id) { mraidview.send('unmuteVideo', id); },
    seekVideo: function (id, time) { mraidview.send('seekVideo', JSON.stringify({ id: id, time: time })); },
    setVideoVolume: function (id, volume) { mraidview.send('setVideoVolume', JSON.stringify({ id: id, volume: volume })); },
    closeVideo: function (id) { mraidview.send('closeVideo', id); },
    hideVideo: function (id) { mraidview.send('hideVideo', id); },
    showVideo: function (id) { mraidview.send('showVideo', id); }
};
