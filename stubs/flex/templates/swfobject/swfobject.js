/* Stand-in for the Flex SDK's templates/swfobject/swfobject.js: embedSWF puts the movie in place
   of the element with the given id. */
var swfobject = {
    embedSWF: function (swfUrl, replaceElemId, width, height, version) {
        var element = document.getElementById(replaceElemId);
        var movie = document.createElement("object");
        movie.setAttribute("type", "application/x-shockwave-flash");
        movie.setAttribute("data", swfUrl);
        movie.setAttribute("width", width);
        movie.setAttribute("height", height);
        element.parentNode.replaceChild(movie, element);
    }
};
