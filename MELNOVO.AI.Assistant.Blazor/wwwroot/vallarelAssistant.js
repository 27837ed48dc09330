// Voice input and output for the assistant chat, over the browser's own Web Speech API.
// Exports exactly the functions that VoiceInterop and AssistantChat invoke.

const Recognition = globalThis.SpeechRecognition || globalThis.webkitSpeechRecognition;
let recognition = null;

export function isRecognitionSupported() {
    return !!Recognition;
}

export function startRecognition(handler, locale) {
    if (!Recognition) {
        handler.invokeMethodAsync("OnSpeechError", "not-supported");
        return;
    }
    stopRecognition();
    const current = new Recognition();
    current.lang = locale;
    current.interimResults = true;
    current.onresult = (event) => {
        let text = "";
        for (let i = event.resultIndex; i < event.results.length; i++) {
            text += event.results[i][0].transcript;
        }
        const final = event.results[event.results.length - 1].isFinal;
        handler.invokeMethodAsync(final ? "OnSpeechRecognized" : "OnSpeechPartial", text);
    };
    current.onerror = (event) => handler.invokeMethodAsync("OnSpeechError", event.error);
    current.onend = () => {
        if (recognition === current) recognition = null;
        handler.invokeMethodAsync("OnSpeechEnded");
    };
    recognition = current;
    current.start();
}

export function stopRecognition() {
    if (recognition) {
        recognition.abort();
        recognition = null;
    }
}

export function speak(text, locale, handler) {
    if (!globalThis.speechSynthesis) {
        handler.invokeMethodAsync("OnSpeakError", "not-supported");
        return;
    }
    const utterance = new SpeechSynthesisUtterance(text);
    utterance.lang = locale;
    utterance.onerror = (event) => handler.invokeMethodAsync("OnSpeakError", event.error);
    speechSynthesis.speak(utterance);
}

export function cancelSpeech() {
    globalThis.speechSynthesis?.cancel();
}

export function scrollToEnd(element) {
    if (element) element.scrollTop = element.scrollHeight;
}
