// Functions the Razor code calls through IJSRuntime.

// Results: a model file dropped on the zone is handed to the zone's InputFile, as if picked there.
window.initDropZone = (id) => {
    const zone = document.getElementById(id);
    if (!zone) return;
    zone.addEventListener('dragover', e => e.preventDefault());
    zone.addEventListener('drop', e => {
        const input = zone.querySelector('input[type=file]');
        if (!input || !e.dataTransfer.files.length) return;
        e.preventDefault();
        input.files = e.dataTransfer.files;
        input.dispatchEvent(new Event('change', { bubbles: true }));
    });
};

// Compare: whether the web view can open a file dialog from script (else the page shows an InputFile).
window.beSupportsFilePicker = () => 'showOpenFilePicker' in window;

// Compare: the reference workbook picked in the web view, as { name, content: base64 }; null on cancel.
window.beExcelOpen = async () => {
    let handle;
    try {
        [handle] = await window.showOpenFilePicker({
            types: [{ description: 'Excel', accept: { 'application/vnd.openxmlformats-officedocument.spreadsheetml.sheet': ['.xlsx'], 'application/vnd.ms-excel': ['.xls'] } }]
        });
    } catch (e) {
        if (e.name === 'AbortError') return null;
        throw e;
    }
    const file = await handle.getFile();
    const bytes = new Uint8Array(await file.arrayBuffer());
    let binary = '';
    for (let i = 0; i < bytes.length; i += 0x8000) binary += String.fromCharCode(...bytes.subarray(i, i + 0x8000));
    return { name: file.name, content: btoa(binary) };
};
