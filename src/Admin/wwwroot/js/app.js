// Shows an image over the page; a click closes it.
window.imageGallery = {
    showLightbox: function (src) {
        const overlay = document.createElement("div");
        overlay.style.cssText = "position:fixed;inset:0;background:rgba(0,0,0,.8);display:flex;align-items:center;justify-content:center;z-index:2000;cursor:pointer";
        const img = document.createElement("img");
        img.src = src;
        img.style.cssText = "max-width:90%;max-height:90%";
        overlay.appendChild(img);
        overlay.onclick = () => overlay.remove();
        document.body.appendChild(overlay);
    }
};
