#!/bin/sh
echo "post-installer $*"
