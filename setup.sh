#!/bin/sh
# Installs all that the build, the tests and the demo need (Debian 12, as root; the .NET SDK is
# already on the machine): mono, Debian's Tao assemblies with SDL 1.2, SDL_image and SDL_mixer,
# Xvfb with Mesa for a display without a screen, and sox that makes the demo's music.
set -e
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends \
	mono-runtime mono-devel \
	libtaoframework-opengl-cil-dev libtaoframework-sdl-cil-dev \
	libsdl1.2debian libsdl-image1.2 libsdl-mixer1.2 \
	xvfb xauth xdotool libgl1-mesa-dri \
	sox libsox-fmt-base
