#!/bin/sh
echo "pre-installer $*"
